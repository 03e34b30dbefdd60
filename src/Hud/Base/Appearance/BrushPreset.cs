using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Appearance
{
    /// <summary>
    /// Named brushes.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum BrushPreset
    {
        Background,
        Border,
        Selected,
        Hover,
    }
}
