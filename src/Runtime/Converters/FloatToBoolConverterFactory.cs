/*
 * Converts a float to a bool, true when it is 0.5f or more: 0.5f is true and 0.4f is false.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters {
  [ComVisible(false)]
  public class FloatToBoolConverterFactory : FuncConverterFactory<float, bool> {
    public FloatToBoolConverterFactory() : base(f => f >= 0.5f) {}
  }
}
