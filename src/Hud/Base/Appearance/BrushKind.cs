using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Appearance
{
    /// <summary>
    /// Chooses whether a shape uses a preset brush or an explicit color.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum BrushKind
    {
        Preset,

        Custom,
    }
}
