/*
 * Exposes one read-only value of type T to its consumers.
 */
namespace SeldaVik.API
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ISinkDataProvider<T>
    {
        T Value { get; }
    }
}
