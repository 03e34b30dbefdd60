/*
 * Evaluates the patch at an evenly spaced (ResolutionX + 1) by (ResolutionY + 1) grid of
 * parameters, adds each point as a vertex, and joins neighbouring vertices into quads through
 * MeshEmitter. Each point is the Bernstein-weighted sum of all control points, so every control
 * point affects the whole surface.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Tensor-product Bezier patch in the XY plane; unless Absolute, control points are offsets from an even grid over -0.5 to 0.5.
    /// </summary>
    public class BezierPatch2dBuilder : IGeometryBuilder<BezierPatch2d>
    {
        public PrimitiveInfo GetPrimitiveInfo(BezierPatch2d descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(BezierPatch2d descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            // Clamping to at least 2 keeps the degree, cx - 1, at 1 or more; it also keeps the
            // divisions in the grid offset below from dividing by zero.
            int cx = Math.Max(2, descriptor.ControlResolutionX), cy = Math.Max(2, descriptor.ControlResolutionY);
            var points = descriptor.ControlPoints;
            var tc = descriptor.TextureCoordinates;
            var n = -Vector3.UnitZ;
            // At least one cell is used in each direction, so u and v are never computed as 0/0.
            int columns = Math.Max(1, descriptor.ResolutionX), rows = Math.Max(1, descriptor.ResolutionY);
            int start = -1;
            for (int y = 0; y <= rows; y++)
            {
                for (int x = 0; x <= columns; x++)
                {
                    float u = (float)x / columns, v = (float)y / rows;
                    var p = Vector2.Zero;
                    for (int j = 0; j < cy; j++)
                    {
                        for (int i = 0; i < cx; i++)
                        {
                            // Points beyond the end of the array, or a null array, count as zero.
                            var control = points != null && j * cx + i < points.Length ? points[j * cx + i] : Vector2.Zero;
                            if (!descriptor.Absolute)
                                control += new Vector2((float)i / (cx - 1) - 0.5f, 0.5f - (float)j / (cy - 1));
                            p += control * Bernstein(cx - 1, i, u) * Bernstein(cy - 1, j, v);
                        }
                    }
                    // Bilinear blend of the four corner coordinates; the defaults give uv = (u,
                    // v).
                    var uv = Vector2.Lerp(Vector2.Lerp(tc[0], tc[1], u), Vector2.Lerp(tc[2], tc[3], u), v);
                    int index = mesh.Vertex(new Vector3(p, 0), n, uv);
                    if (start < 0) start = index;
                }
            }
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < columns; x++)
                {
                    // Rows hold columns + 1 vertices; with columns = 16, cell (x, y) starts at 17y
                    // + x, and the vertex below it is i + 17.
                    int i = start + y * (columns + 1) + x;
                    mesh.Quad(i, i + 1, i + columns + 2, i + columns + 1);
                }
            }
        }

        /// <summary>
        /// Computes C(degree, index) * t^index * (1 - t)^(degree - index). The binomial is built up
        /// one factor at a time: for degree 3 and index 2 it runs 1 * 2 / 1 = 2, then 2 * 3 / 2 =
        /// 3. Math.Pow(0, 0) is 1, so at t = 0 and t = 1 the end weights are exactly 1.
        /// </summary>
        static float Bernstein(int degree, int index, float t)
        {
            double binomial = 1;
            for (int k = 1; k <= index; k++)
                binomial = binomial * (degree - index + k) / k;
            return (float)(binomial * Math.Pow(t, index) * Math.Pow(1 - t, degree - index));
        }
    }
}
