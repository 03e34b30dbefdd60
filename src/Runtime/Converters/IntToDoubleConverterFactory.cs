/*
 * Widens an int to a double implicitly, and every int value converts exactly.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters {
  [ComVisible(false)]
  public class IntToDoubleConverterFactory : FuncConverterFactory<int, double> {
    public IntToDoubleConverterFactory() : base(i => i) {}
  }
}
