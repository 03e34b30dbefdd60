/*
 * Converts a bool to a float: true gives 1f, false gives 0f.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters {
  [ComVisible(false)]
  public class BoolToFloatConverterFactory : FuncConverterFactory<bool, float> {
    public BoolToFloatConverterFactory() : base(b => b ? 1f : 0f) {}
  }
}
