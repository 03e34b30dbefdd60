/*
 * Narrows a double to a float by a cast; values beyond float's range become infinity.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters {
  [ComVisible(false)]
  public class DoubleToFloatConverterFactory : FuncConverterFactory<double, float> {
    public DoubleToFloatConverterFactory() : base(i => (float)i) {}
  }
}
