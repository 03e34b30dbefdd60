/*
 * Static functions for a node library that build a 3D line segment from two points, split it back
 * into its endpoints, read its direction and derive a placement matrix for it. Each function is
 * stateless and works only on its arguments.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Maths
{
    /// <summary>
    /// Provides functions for constructing and manipulating segments.
    /// </summary>
    [FunctionLibrary("Segment3")]
    [ComVisible(false)]
    public static class Segments3d
    {
        [Metadata("flt.library.maths.segment3d.join", "Segment3d", "Join", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static LineSegment3 Join
        (
            [Default(-1, -1, -1)]Vector3 from,
            [Default(1, 1, 1)]Vector3 to)
        {
            return new LineSegment3(from, to);
        }

        [Metadata("flt.library.maths.segment3d.split", "Segment3d", "Split", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static void Split(
          LineSegment3 input,
          out Vector3 from,
          out Vector3 to)
        {
            from = input.From;
            to = input.To;
        }

        #region properties
        [Metadata("flt.library.maths.segment3d.direction", "Direction", "Segment", SubCategory ="3d", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static Vector3 Direction(LineSegment3 input) => input.Direction;
        #endregion

        #region transform

        /// <summary>
        /// Builds a matrix that maps a unit span along +Y, starting at the origin, onto the
        /// segment.
        /// </summary>
        [Metadata("flt.library.maths.segment3d.axisangle", "AxisAngle", "Segment", SubCategory = "3d", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static Matrix AxisAngle(
        [Name("Input")]LineSegment3 line)
        {
            var m = Matrix.Translation(line.From);

            var l = line.To - line.From;
            var length = l.Length();
            l.Normalize();
            // The rotation axis is perpendicular to both +Y and the direction; e.g. a segment from
            // (0,0,0) to (0,0,2) gives length 2, direction (0,0,1), axis (1,0,0) and angle π/2.
            var axis = Vector3.Cross(Vector3.UnitY, l);
            axis.Normalize();
            var a = (float)System.Math.Acos(Vector3.Dot(l, Vector3.UnitY));

            m = Matrix.RotationAxis(axis, a) * m;

            // SharpDX multiplies row vectors, so the left factor applies first: points are scaled
            // along Y by the length, then rotated, then moved to From.
            return Matrix.Scaling(1, length, 1) * m;
        }
        #endregion
    }
}
