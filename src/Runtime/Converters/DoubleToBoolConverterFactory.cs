/*
 * Converts a double to a bool, true when it is at least 0.5: 0.49 gives false, and NaN gives
 * false.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters {
  [ComVisible(false)]
  public class DoubleToBoolConverterFactory : FuncConverterFactory<double, bool> {
    public DoubleToBoolConverterFactory() : base(i => i >= 0.5) {}
  }
}
