/*
 * Asks a provider for a factory for type T and casts its result. When the type is unsupported, it
 * falls back to default(T) and returns false.
 */
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Defaults {
  [ComVisible(false)]
  public static class FriendlyDefaultProviderExtensionMethods {
    public static bool TryGetFriendlyDefault<T>(this IFriendlyDefaultProvider provider, out T friendlyDefault) {
      System.Func<object> providerFunc;
      if(provider.TryGetProvider(typeof(T), out providerFunc)) {
        friendlyDefault = (T)providerFunc();
        return true;
      } else {
        friendlyDefault = default(T);
        return false;
      }
    }
  }
}
