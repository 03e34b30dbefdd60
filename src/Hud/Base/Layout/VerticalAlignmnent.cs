using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Layout
{
    /// <summary>
    /// Explicit values 0 to 2, in the same order as the horizontal alignment.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum VerticalAlignmnent
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
    }
}
