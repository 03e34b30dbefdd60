/*
 * Bezier handle point, given as a time and a value.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Maths.Animation
{
    [ComVisible(false)]
    public struct BezierCurveHandle
    {
        public float Time;
        public float Value;
    }
}
