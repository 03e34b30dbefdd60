using System.Runtime.InteropServices;
namespace SeldaVik.Hud.Base.Layout
{
    /// <summary>
    /// Layout direction.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum Orientation
    {
        Horizontal,
        Vertical
    }
}
