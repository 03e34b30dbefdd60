/*
 * Anything that exposes a read-only string name.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface INamed
    {
        string Name { get; }
    }
}
