/*
 * Only positive ints give true; zero and negative values give false.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters {
  [ComVisible(false)]
  public class IntToBoolConverterFactory : FuncConverterFactory<int, bool> {
    public IntToBoolConverterFactory() : base(i => i > 0) {}
  }
}
