/*
 * Anything that exposes a single parameterless Present method.
 */
namespace SeldaVik.Core.Graphics
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IPresentable
    {
        void Present();
    }
}
