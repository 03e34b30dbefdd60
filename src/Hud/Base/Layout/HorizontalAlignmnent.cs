using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Layout
{
    /// <summary>
    /// Explicit values 0 to 2.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum HorizontalAlignmnent
    {
        Left = 0,
        Center = 1,
        Right = 2,
    }
}
