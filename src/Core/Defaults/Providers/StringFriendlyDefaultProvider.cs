/*
 * Supplies string.Empty as the default for string. Every other type gets a false result and a
 * factory that throws.
 */
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Defaults.Providers {
  [ComVisible(false)]
  public class StringFriendlyDefaultProvider : IFriendlyDefaultProvider {
    public bool TryGetProvider(global::System.Type type, out global::System.Func<object> provideFriendlyFunc) {
      if(type == typeof(string)) {
        provideFriendlyFunc = () => string.Empty;
        return true;
      } else {
        provideFriendlyFunc = () => { throw new System.InvalidOperationException("type not supported"); };
        return false;
      }
    }
  }
}
