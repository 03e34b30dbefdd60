/*
 * Casts a float to an int, truncating toward zero, so 3.7f gives 3.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters {
  [ComVisible(false)]
  public class FloatToIntConverterFactory : FuncConverterFactory<float, int> {
    public FloatToIntConverterFactory() : base(f => (int)f) {}
  }
}
