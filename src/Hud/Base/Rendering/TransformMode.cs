using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Rendering
{
    /// <summary>
    /// Relative composes with the current transform. Absolute replaces it.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum TransformMode
    {
        Relative,
        Absolute,
    }
}
