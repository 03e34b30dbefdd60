using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Shapes
{
    /// <summary>
    /// Whether a path is stroked or filled.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum PathShapeKind
    {
        Outline,

        Filled,
    }
}
