/*
 * Converts a bool to an int: true gives 1, false gives 0.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters {
  [ComVisible(false)]
  public class BoolToIntConverterFactory : FuncConverterFactory<bool, int> {
    public BoolToIntConverterFactory() : base(b => b ? 1 : 0) {}
  }
}
