/*
 * One keyframe with sequential layout, holding a value, left and right handles that each carry a
 * time and a value, and a NoInterpolation flag.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Maths.Animation
{
    [ComVisible(false)]
    [StructLayout(LayoutKind.Sequential)]
    public struct BezierCurveData
    {
        public float Value;
        public BezierCurveHandle LeftHandle;
        public BezierCurveHandle RightHandle;
        public bool NoInterpolation;
    }
}
