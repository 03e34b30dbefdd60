using SeldaVik.Hud.Base.Rendering;
using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Views
{
    /// <summary>
    /// Draws a control through the renderer it is given.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface IHudControlView
    {
        void Render(IHudRenderer renderer);
    }
}
