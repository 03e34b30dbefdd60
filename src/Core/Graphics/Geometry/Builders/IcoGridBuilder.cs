/*
 * Builds a plane of triangles whose odd rows are shifted by half a cell. It first stores every
 * vertex index in a table, then joins adjacent rows into triangles, using different patterns for
 * even and odd rows. Positions are clamped, so both sides of the grid stay straight.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Grid of triangles whose odd rows are shifted by half a cell.
    /// </summary>
    public class IcoGridBuilder : IGeometryBuilder<IcoGrid>
    {
        public PrimitiveInfo GetPrimitiveInfo(IcoGrid descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(IcoGrid descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            var h = descriptor.Size * 0.5f;
            var axis = descriptor.PlaneAxis;
            var n = Vector3.Normalize(Vector3.Cross(axis.RemapFromXY(1, 0), axis.RemapFromXY(0, 1)));
            int columns = Math.Max(1, descriptor.ResolutionX), rows = Math.Max(1, descriptor.ResolutionY);
            // Each row gets columns + 2 vertices, one more than the cells need, so that a shifted
            // row still reaches both sides.
            var index = new int[rows + 1, columns + 2];
            for (int y = 0; y <= rows; y++)
            {
                float shift = (y & 1) == 0 ? 0.0f : 0.5f;
                for (int x = 0; x <= columns + 1; x++)
                {
                    // The clamp pins the outer vertices to the border. On even rows, x = columns +
                    // 1 clamps to u = 1, the same as x = columns; on odd rows, x = 0 clamps from
                    // -0.5 / columns to u = 0.
                    float u = Math.Min(1.0f, Math.Max(0.0f, (x - shift) / columns)), v = (float)y / rows;
                    index[y, x] = mesh.Vertex(axis.RemapFromXY((2 * u - 1) * h.X, (1 - 2 * v) * h.Y), n, new Vector2(u, v));
                }
            }
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x <= columns; x++)
                {
                    if ((y & 1) == 0)
                    {
                        // On an even row, the next row is shifted right, so each top edge pairs
                        // with the lower vertex x + 1.
                        mesh.Triangle(index[y, x], index[y, x + 1], index[y + 1, x + 1]);
                        // At x = 0 the lower triangle would use the clamped edge vertex on the
                        // left, so it is skipped.
                        if (x > 0) mesh.Triangle(index[y, x], index[y + 1, x + 1], index[y + 1, x]);
                    }
                    else
                    {
                        mesh.Triangle(index[y, x], index[y + 1, x + 1], index[y + 1, x]);
                        // At x = columns the upper triangle would reach past the last even-row
                        // vertex, which is clamped, so it is skipped.
                        if (x < columns) mesh.Triangle(index[y, x], index[y, x + 1], index[y + 1, x + 1]);
                    }
                }
            }
        }
    }
}
