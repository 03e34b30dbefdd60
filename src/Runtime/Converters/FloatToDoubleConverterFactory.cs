/*
 * Widens a float to a double implicitly, and every float value converts exactly.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters {
  [ComVisible(false)]
  public class FloatToDoubleConverterFactory : FuncConverterFactory<float, double> {
    public FloatToDoubleConverterFactory() : base(i => i) {}
  }
}
