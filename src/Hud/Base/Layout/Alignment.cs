/*
 * Nine anchor positions in a 3×3 grid, numbered row by row, so a value equals row×3+column; for
 * example, MiddleRight is 1×3+2 = 5.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Layout
{
    [ComVisible(false)] // not visible to COM components
    public enum Alignment
    {
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight,
    }
}
