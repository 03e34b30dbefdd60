using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Shapes
{
    /// <summary>
    /// Segment types.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum PathElementKind
    {
        Line,
        QuadraticBezier,
        CubicBezier
    }
}
