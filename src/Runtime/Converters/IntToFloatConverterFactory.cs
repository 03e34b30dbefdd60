/*
 * Converts an int to a float implicitly, which can lose precision above 2^24: 16777217 becomes
 * 16777216.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters {
  [ComVisible(false)]
  public class IntToFloatConverterFactory : FuncConverterFactory<int, float> {
    public IntToFloatConverterFactory() : base(i => i) {}
  }
}
