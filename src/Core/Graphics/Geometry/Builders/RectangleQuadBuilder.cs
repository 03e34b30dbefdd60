/*
 * Emits one quad of Size in the PlaneAxis plane through RectangleGridBuilder.Sheet with one column
 * and one row, which adds four vertices and a single Int4 face whose indices start at 0.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Single quad in its plane.
    /// </summary>
    public class RectangleQuadBuilder
    {
        public void Construct(Quad descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int4> appendQuad)
        {
            var h = descriptor.Size * 0.5f;
            var axis = descriptor.PlaneAxis;
            var n = RectangleGridBuilder.PlaneNormal(axis);
            RectangleGridBuilder.Sheet(0, 1, 1,
                (u, v) => Tuple.Create(axis.RemapFromXY((2 * u - 1) * h.X, (1 - 2 * v) * h.Y), n), appendVertex, appendQuad);
        }
    }
}
