/*
 * Which side a handle points to: left, right, top or bottom.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Maths.Surfaces
{
    [ComVisible(false)]
    public enum HandleDirection
    {
        Left,

        Right,

        Top,

        Bottom
    }
}
