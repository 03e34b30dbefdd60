/*
 * Converts a bool to a double: true gives 1.0, false gives 0.0.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters {
  [ComVisible(false)]
  public class BoolToDoubleConverterFactory : FuncConverterFactory<bool, double> {
    public BoolToDoubleConverterFactory() : base(b => b ? 1d : 0d) {}
  }
}
