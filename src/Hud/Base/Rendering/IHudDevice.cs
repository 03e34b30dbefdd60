using SeldaVik.Hud.Base.Shapes;
using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Rendering
{
    /// <summary>
    /// Creates geometry for a single path.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface IHudDevice
    {
        ICachedGeometry CreatePathGeometry(Path path);
    }
}
