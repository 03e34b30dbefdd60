/*
 * Geometry helpers for the spatial trees: halving a RectangleF into four quarters and a
 * BoundingBox into eight octants for the tree nodes' children, plus a circle-against-rectangle
 * test, a box centre and in-place corner reordering.
 */
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Core.Maths.Spatial
{
    [ComVisible(false)]
    public static class SplitExtensionMethods
    {
        /// <summary>
        /// A rectangle at (0, 0) sized 10 by 4 gives 5 by 2 quarters at (0, 0), (5, 0), (0, 2) and
        /// (5, 2), in that index order.
        /// </summary>
        public static RectangleF[] Split(this RectangleF rectangle)
        {
            var bounds      = new RectangleF[4];

            Vector2 center  = rectangle.Center;
            Vector2 size    = new Vector2(rectangle.Width * 0.5f, rectangle.Height * 0.5f);
            bounds[0]       = new RectangleF(rectangle.Left, rectangle.Top,            size.X, size.Y);
            bounds[1]       = new RectangleF(center.X,       rectangle.Top,            size.X, size.Y);
            bounds[2]       = new RectangleF(rectangle.Left, center.Y,                 size.X, size.Y);
            bounds[3]       = new RectangleF(center.X,       center.Y,                 size.X, size.Y);

            return bounds;
        }

        /// <summary>
        /// Clamps the position into the rectangle to get its nearest point, then compares squared
        /// distances; for a 10 by 10 rectangle at the origin, (13, 4) clamps to (10, 4), distance
        /// squared 9, which passes for radiusSquare 16 but not 9 as the test is strict.
        /// </summary>
        public static bool Intersect(this RectangleF rectangle, Vector2 position, float radiusSquare)
        {
            float clampedX  = MathUtil.Clamp(position.X, rectangle.Left, rectangle.Right);
            float clampedY  = MathUtil.Clamp(position.Y, rectangle.Top, rectangle.Bottom);

            float distX     = position.X - clampedX;
            float distY     = position.Y - clampedY;
            var distSquare  = distX * distX + distY * distY;

            return distSquare < radiusSquare;
        }

        public static Vector3 Center(this BoundingBox box)
        {
            return (box.Maximum + box.Minimum) * 0.5f;
        }

        /// <summary>
        /// Index bits pick the upper half per axis, 4 for X, 2 for Y and 1 for Z, so index 5 spans
        /// centre to max in X and Z; neighbouring octants share the centre planes.
        /// </summary>
        public static BoundingBox[] Split(this BoundingBox box)
        {
            var bounds = new BoundingBox[8];

            var center  = box.Center();
            var min     = box.Minimum;
            var max     = box.Maximum;


            bounds[0] = new BoundingBox(new Vector3(min.X, min.Y, min.Z),       new Vector3(center.X, center.Y, center.Z));
            bounds[1] = new BoundingBox(new Vector3(min.X, min.Y, center.Z),    new Vector3(center.X, center.Y, max.Z));
            bounds[2] = new BoundingBox(new Vector3(min.X, center.Y, min.Z),    new Vector3(center.X, max.Y, center.Z));
            bounds[3] = new BoundingBox(new Vector3(min.X, center.Y, center.Z), new Vector3(center.X, max.Y, max.Z));
            bounds[4] = new BoundingBox(new Vector3(center.X, min.Y, min.Z),    new Vector3(max.X, center.Y, center.Z));
            bounds[5] = new BoundingBox(new Vector3(center.X, min.Y, center.Z), new Vector3(max.X, center.Y, max.Z));
            bounds[6] = new BoundingBox(new Vector3(center.X, center.Y, min.Z), new Vector3(max.X, max.Y, center.Z));
            bounds[7] = new BoundingBox(new Vector3(center.X, center.Y, center.Z), new Vector3(max.X, max.Y, max.Z));

            return bounds;
        }

        /// <summary>
        /// Swaps Minimum and Maximum per axis where reversed, in place through ref; min (3, 0, 0)
        /// with max (1, 2, 2) becomes (1, 0, 0) and (3, 2, 2).
        /// </summary>
        public static void SwapBounds(ref BoundingBox box)
        {
            if (box.Minimum.X > box.Maximum.X)
                Utilities.Swap(ref box.Minimum.X, ref box.Maximum.X);

            if (box.Minimum.Y > box.Maximum.Y)
                Utilities.Swap(ref box.Minimum.Y, ref box.Maximum.Y);

            if (box.Minimum.Z > box.Maximum.Z)
                Utilities.Swap(ref box.Minimum.Z, ref box.Maximum.Z);
        }
    }
}
