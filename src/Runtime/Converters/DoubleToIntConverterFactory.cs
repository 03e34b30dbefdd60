/*
 * Casts a double to an int, truncating toward zero: 2.9 gives 2 and -2.9 gives -2.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters {
  [ComVisible(false)]
  public class DoubleToIntConverterFactory : FuncConverterFactory<double, int> {
    public DoubleToIntConverterFactory() : base(i => (int)i) {}
  }
}
