/*
 * Builds axis-aligned bounds as the componentwise minimum and maximum of a point list, seeded with
 * the first point. The array overload wraps a slice in an ArraySegment and reuses the list
 * version.
 */
using System;
using System.Collections.Generic;
using SharpDX;

namespace SeldaVik.Core.Maths
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class BoundsBuilders
    {
        /// <summary>
        /// An empty or null list gives an empty box at the origin.
        /// </summary>
        public static BoundingBox BoundingBoxFromPointList(IReadOnlyList<Vector3> points)
        {
            if (points == null || points.Count == 0)
            {
                return new BoundingBox();
            }
            Vector3 min = points[0];
            Vector3 max = points[0];
            // Example: (1, 5, 0) and (3, 2, 0) give Minimum (1, 2, 0) and Maximum (3, 5, 0).
            for (int i = 1; i < points.Count; i++)
            {
                Vector3 p = points[i];
                Vector3.Min(ref min, ref p, out min);
                Vector3.Max(ref max, ref p, out max);
            }
            return new BoundingBox(min, max);
        }

        public static void BoundingBoxFromPoints(Vector3[] points, int offset, int count, out BoundingBox box)
        {
            // A count running past the end is cut to the points left after offset. An offset equal
            // to the length gives an empty box; an offset past the end makes the segment length
            // negative, and ArraySegment throws.
            var segment = new ArraySegment<Vector3>(points, offset, Math.Min(count, points.Length - offset));
            box = BoundingBoxFromPointList(segment);
        }

        public static RectangleF BoundingRectangleFromPointList(IReadOnlyList<Vector2> points)
        {
            if (points == null || points.Count == 0)
            {
                return new RectangleF();
            }
            Vector2 min = points[0];
            Vector2 max = points[0];
            for (int i = 1; i < points.Count; i++)
            {
                Vector2 p = points[i];
                Vector2.Min(ref min, ref p, out min);
                Vector2.Max(ref max, ref p, out max);
            }
            // Points (2, 3) and (5, 1) give x 2, y 1, width 3, height 2.
            return new RectangleF(min.X, min.Y, max.X - min.X, max.Y - min.Y);
        }
    }
}
