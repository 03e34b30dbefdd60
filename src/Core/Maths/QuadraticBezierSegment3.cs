/*
 * Holds a 3D quadratic Bezier segment (two endpoints and one control point). Point and derivative
 * are evaluated with the scalar MathUtils functions, one axis at a time.
 */
using SharpDX;

namespace SeldaVik.Core.Maths
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct QuadraticBezierSegment3
    {
        public Vector3 From;
        public Vector3 Control;
        public Vector3 To;

        /// <summary>
        /// Each of the three axes is evaluated independently with the same scalar MathUtils
        /// quadratic formula.
        /// </summary>
        public Vector3 Evaluate(float t)
        {
            Vector3 result = new Vector3();
            result.X = MathUtils.EvaluateQuadraticBezier(t, this.From.X, this.Control.X, this.To.X);
            result.Y = MathUtils.EvaluateQuadraticBezier(t, this.From.Y, this.Control.Y, this.To.Y);
            result.Z = MathUtils.EvaluateQuadraticBezier(t, this.From.Z, this.Control.Z, this.To.Z);
            return result;
        }

        public Vector3 EvaluateDerivative(float t)
        {
            // The derivative is built component by component from
            // MathUtils.EvaluateQuadraticBezierDerivativw on each axis.
            Vector3 result = new Vector3();
            result.X = MathUtils.EvaluateQuadraticBezierDerivativw(t, this.From.X, this.Control.X, this.To.X);
            result.Y = MathUtils.EvaluateQuadraticBezierDerivativw(t, this.From.Y, this.Control.Y, this.To.Y);
            result.Z = MathUtils.EvaluateQuadraticBezierDerivativw(t, this.From.Z, this.Control.Z, this.To.Z);
            return result;
        }
    }
}
