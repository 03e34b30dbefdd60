using System;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Grid of quads in its plane, faces listed bottom-left, bottom-right, top-right, top-left.
    /// </summary>
    public class RectangleGridBuilder
    {
        public void Construct(Grid descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int4> appendQuad)
        {
            var h = descriptor.Size * 0.5f;
            var axis = descriptor.PlaneAxis;
            var n = PlaneNormal(axis);
            Sheet(0, Math.Max(1, descriptor.ResolutionX), Math.Max(1, descriptor.ResolutionY),
                (u, v) => Tuple.Create(axis.RemapFromXY((2 * u - 1) * h.X, (1 - 2 * v) * h.Y), n), appendVertex, appendQuad);
        }

        /// <summary>
        /// A (columns + 1) x (rows + 1) sheet of vertices from surface(u, v), both running 0 to 1,
        /// one quad per cell; returns the number of vertices added.
        /// </summary>
        /// <summary>
        /// The normal that RectangleArrayBuilder gives each plane.
        /// </summary>
        internal static Vector3 PlaneNormal(PlaneAxis planeAxis)
        {
            if (planeAxis == PlaneAxis.XZ)
                return Vector3.Up;
            if (planeAxis == PlaneAxis.YZ)
                return Vector3.Right;
            return new Vector3(0.0f, 0.0f, -1.0f);
        }

        internal static int Sheet(int first, int columns, int rows, Func<float, float, Tuple<Vector3, Vector3>> surface,
            Action<Vector3, Vector3, Vector2> appendVertex, Action<Int4> appendQuad)
        {
            for (int y = 0; y <= rows; y++)
            {
                for (int x = 0; x <= columns; x++)
                {
                    float u = (float)x / columns, v = (float)y / rows;
                    var point = surface(u, v);
                    appendVertex(point.Item1, point.Item2, new Vector2(u, v));
                }
            }
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < columns; x++)
                {
                    int i = first + y * (columns + 1) + x;
                    appendQuad(new Int4(i + columns + 1, i + columns + 2, i + 1, i));
                }
            }
            return (columns + 1) * (rows + 1);
        }
    }
}
