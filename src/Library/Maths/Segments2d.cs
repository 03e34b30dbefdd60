/*
 * Static library of LineSegment2 nodes. It joins and splits endpoints, expands a segment, reads
 * its direction, intersects two segments, and builds a transform that places a unit segment along
 * the input. Most methods forward to LineSegment2, while AxisAngle does its own matrix work on a
 * 3D copy of the segment.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Library.Maths
{
    [ComVisible(false)]
    [FunctionLibrary("Segment2")]
    public static class Segments2d
    {


        #region Line2d

        [Metadata("flt.library.maths.segment2d.join", "LineSegment2d", "Join", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static LineSegment2 Join([Default(-1f, -1f)] Vector2 from, [Default(1f, 1f)] Vector2 to)
        {
            // With the defaults the segment runs diagonally from (-1, -1) to (1, 1).
            return new LineSegment2(from, to);
        }


        [Metadata("flt.library.maths.segment2d.split", "LineSegment2d", "Split", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static void Split(LineSegment2 input, out Vector2 from, out Vector2 to)
        {
            from = input.From;
            to = input.To;
        }

        [Metadata("flt.library.maths.segment2d.expand", "Expand", "LineSegment2d", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static LineSegment2 Expand(LineSegment2 input, float d=1f)
        {
            return input.Expand(d);
        }

        #region Functions

        [Metadata("flt.library.maths.segment2d.direction", "Direction", "LineSegment2d", SubCategory = "2d", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Vector2 Direction(LineSegment2 input)
        {
            return input.Direction;
        }

        [Metadata("flt.library.maths.segment2d.intersects", "Intersects", "LineSegment2d", SubCategory = "2d", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static bool Intersects(LineSegment2 input1, LineSegment2 input2, out Vector2 position)
        {
            // The intersection point comes back through position, and the bool result comes from
            // LineSegment2.Intersects.
            return LineSegment2.Intersects(input1,input2,out position);
        }

        [Metadata("flt.library.maths.segment2d.axisangle", "AxisAngle", "LineSegment2d", SubCategory = "2d", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Matrix AxisAngle(LineSegment2 input)
        {
            // Converting with ToSegment3(0f) lets SharpDX's Vector3 and Matrix helpers do the
            // work.
            LineSegment3 input3 = input.ToSegment3(0f);
            Matrix newTransform = Matrix.Translation(input3.From);
            Vector3 Direction = input3.To-input3.From;
            float distance =Direction.Length();
            Direction.Normalize();
            // The rotation axis is perpendicular to both +Y and the segment direction, and the
            // angle between them comes from the dot product, so the rotation turns +Y onto the
            // direction.
            Vector3 Perpendicular = Vector3.Cross(Vector3.UnitY, Direction);
            Perpendicular.Normalize();
            float angle = (float)Math.Acos(Vector3.Dot(Direction,Vector3.UnitY));
            newTransform = Matrix.RotationAxis(Perpendicular, angle) * newTransform;
            // SharpDX multiplies row vectors, so points are scaled along Y by the length, then
            // rotated, then moved to From. For a segment from the origin to (2, 0, 0): length 2,
            // axis (0, 0, -1), angle π/2, and (0, 1, 0) goes to (0, 2, 0) and then to (2, 0, 0),
            // the segment's end.
            return Matrix.Scaling(1, distance, 1) * newTransform;
        }

        #endregion Functions

        #endregion Line2d
    }
}
