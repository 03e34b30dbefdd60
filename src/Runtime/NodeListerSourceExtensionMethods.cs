/*
 * Pulls a typed object out of a NodeListerSource. It succeeds only for an Object-kind source whose
 * non-null data is an instance of T; in every other case it returns false with result left at
 * default(T).
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    [ComVisible(false)]
    public static class NodeListerSourceExtensionMethods
    {
        public static bool TryGetObject<T>(this NodeListerSource source, out T result)
        {
            result = default(T);
            if (source.Kind == NodeListerSourceKind.Object)
            {
                if (source.ObjectData != null)
                {
                    if (source.ObjectData is T)
                    {
                        result = (T) source.ObjectData;
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }
    }
}
