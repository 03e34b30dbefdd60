using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Rendering
{
    /// <summary>
    /// A geometry built once by a factory or device and drawn many times.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface ICachedGeometry
    {
    }
}
