/*
 * Holds a 2D quadratic Bezier segment (two endpoints and one control point). Each axis is
 * evaluated separately through the scalar MathUtils functions for the point and the derivative.
 */
using SharpDX;

namespace SeldaVik.Core.Maths
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct QuadraticBezierSegment2
    {
        public Vector2 From;
        public Vector2 Control;
        public Vector2 To;

        public Vector2 Evaluate(float t)
        {
            Vector2 result = new Vector2();
            result.X = MathUtils.EvaluateQuadraticBezier(t, this.From.X, this.Control.X, this.To.X);
            result.Y = MathUtils.EvaluateQuadraticBezier(t, this.From.Y, this.Control.Y, this.To.Y);
            return result;
        }

        public Vector2 EvaluateDerivative(float t)
        {
            Vector2 result = new Vector2();
            result.X = MathUtils.EvaluateQuadraticBezierDerivativw(t, this.From.X, this.Control.X, this.To.X);
            result.Y = MathUtils.EvaluateQuadraticBezierDerivativw(t, this.From.Y, this.Control.Y, this.To.Y);
            return result;
        }
    }
}
