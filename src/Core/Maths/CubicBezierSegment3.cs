/*
 * Holds a 3D cubic Bezier segment as two endpoints and two control points. Evaluate and
 * EvaluateDerivative forward to MathUtils.
 */
using SharpDX;

namespace SeldaVik.Core.Maths
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct CubicBezierSegment3
    {
        public Vector3 From;
        public Vector3 Control1;
        public Vector3 Control2;
        public Vector3 To;

        public Vector3 Evaluate(float t)
        {
            return MathUtils.EvaluateBezier(t, this.From, this.Control1, this.Control2, this.To);
        }

        public Vector3 EvaluateDerivative(float t)
        {
            return MathUtils.EvaluateBezierDerivative(t, this.From, this.Control1, this.Control2, this.To);
        }

        public void Split(float t, out CubicBezierSegment3 c1, out CubicBezierSegment3 c2)
        {
            Vector3 middle = Evaluate(t);
            // The subdivision works like the 2D Split: c3 is the curve point at t. The first half
            // is From, l1, c1_, c3 and the second half is c3, c2_, l3, To.
            Vector3 l1 = Vector3.Lerp(this.From, this.Control1, t);
            Vector3 l2 = Vector3.Lerp(this.Control1, this.Control2, t);
            Vector3 l3 = Vector3.Lerp(this.Control2, this.To, t);
            Vector3 c1_ = Vector3.Lerp(l1, l2, t);
            Vector3 c2_ = Vector3.Lerp(l2, l3, t);
            Vector3 c3 = Vector3.Lerp(c1_, c2_, t);
            c1 = new CubicBezierSegment3()
            {
                From = this.From,
                Control1 = l1,
                Control2 = c1_,
                To = c3
            };
            c2 = new CubicBezierSegment3()
            {
                From = c3,
                Control1 = c2_,
                Control2 = l3,
                To = this.To
            };
        }
    }
}
