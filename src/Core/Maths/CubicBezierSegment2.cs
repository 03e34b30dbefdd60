/*
 * Holds a 2D cubic Bezier segment as two endpoints and two control points. Evaluation and the
 * derivative delegate to MathUtils. Split subdivides the segment by de Casteljau's construction
 * into two halves that together trace the same curve. Offset builds an approximate parallel curve
 * by shifting each leg of the control polygon and re-intersecting the shifted legs.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Maths
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct CubicBezierSegment2 
    {
        public Vector2 From;
        public Vector2 Control1;
        public Vector2 Control2;
        public Vector2 To;

        public Vector2 Evaluate(float t)
        {
            return MathUtils.EvaluateBezier(t, this.From, this.Control1, this.Control2, this.To);
        }

        public Vector2 EvaluateDerivative(float t)
        {
            return MathUtils.EvaluateBezierDerivative(t, this.From, this.Control1, this.Control2, this.To);
        }

        public void Split(float t, out CubicBezierSegment2 c1, out CubicBezierSegment2 c2)
        {
            Vector2 middle = Evaluate(t);
            // The three control-polygon legs are interpolated at t, then the results are
            // interpolated again twice. The last point, c3, is the curve point at t and becomes
            // the shared end of both halves. At t 0.5, l1 is the midpoint of From and Control1.
            Vector2 l1 = Vector2.Lerp(this.From, this.Control1, t);
            Vector2 l2 = Vector2.Lerp(this.Control1, this.Control2, t);
            Vector2 l3 = Vector2.Lerp(this.Control2, this.To, t);
            Vector2 c1_ = Vector2.Lerp(l1, l2, t);
            Vector2 c2_ = Vector2.Lerp(l2, l3, t);
            Vector2 c3 = Vector2.Lerp(c1_, c2_, t);
            // The left half keeps the outer points of each level on the From side and the right
            // half those on the To side, so both meet at c3 with matching tangents.
            c1 = new CubicBezierSegment2()
            {
                From = this.From,
                Control1 = l1,
                Control2 = c1_,
                To = c3
            };
            c2 = new CubicBezierSegment2()
            {
                From = c3,
                Control1 = c2_,
                Control2 = l3,
                To = this.To
            };
        }

        /// <summary>
        /// Reads only the input parameter, not this segment. Each output is the normalised
        /// MathUtils.CrossProduct2 of one leg, scaled to length.
        /// </summary>
        public void EvaluateTangentsPerpendicular(CubicBezierSegment2 input, float length, out Vector2 t1, out Vector2 t2, out Vector2 t3)
        {
            Vector2 d1 = input.Control1 - input.From;
            Vector2 d2 = input.Control2 - input.Control1;
            Vector2 d3 = input.To - input.Control2;
            t1 = Vector2.Normalize(MathUtils.CrossProduct2(d1)) * length;
            t2 = Vector2.Normalize(MathUtils.CrossProduct2(d2)) * length;
            t3 = Vector2.Normalize(MathUtils.CrossProduct2(d3)) * length;
        }

        public CubicBezierSegment2 Offset(float length)
        {
            // Each leg gets its own offset vector, and the new endpoints use the first and last
            // leg offsets, so the end tangent directions are kept.
            Vector2 t1 = Vector2.Normalize(MathUtils.CrossProduct2(this.Control1 - this.From)) * length;
            Vector2 t2 = Vector2.Normalize(MathUtils.CrossProduct2(this.Control2 - this.Control1)) * length;
            Vector2 t3 = Vector2.Normalize(MathUtils.CrossProduct2(this.To - this.Control2)) * length;
            LineSegment2 l1 = new LineSegment2(this.From + t1, this.Control1 + t1);
            LineSegment2 l2 = new LineSegment2(this.Control1 + t2, this.Control2 + t2);
            LineSegment2 l3 = new LineSegment2(this.Control2 + t3, this.To + t3);
            // The shifted legs are stretched with Expand before intersecting, so a corner that
            // lies beyond the original leg ends is still found.
            float expandTo = 10000;
            l1 = l1.Expand(expandTo);
            l2 = l2.Expand(expandTo);
            l3 = l3.Expand(expandTo);
            Vector2 c1;
            bool id1 = LineSegment2.Intersects(l1, l2, out c1);
            Vector2 c2;
            bool id2 = LineSegment2.Intersects(l2, l3, out c2);
            // Parallel adjacent legs have no corner; shift the shared control point along the normal instead.
            if (!id1) c1 = this.Control1 + t2;
            if (!id2) c2 = this.Control2 + t2;
            return new CubicBezierSegment2()
            {
                From = this.From + t1,
                Control1 = c1,
                Control2 = c2,
                To = this.To + t3
            };
        }

        /// <summary>
        /// Indexes 0 to 3 give From, Control1, Control2 and To; any other index throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public Vector2 this[int i]
        {
            get
            {
                if (i == 0) return From;
                if (i == 1) return Control1;
                if (i == 2) return Control2;
                if (i == 3) return To;
                throw new ArgumentOutOfRangeException("must be between 0 and 3 (inclusive)");
            }
        }
    }
}
