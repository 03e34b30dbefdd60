/*
 * Builds a plane grid of Size, centered on the origin, in the plane chosen by PlaneAxis. The
 * normal is taken from the mapped X and Y directions. The full panel is one shared-vertex
 * MeshEmitter sheet; the odd-even panel emits each kept cell as its own four vertices.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Grid of quads in its plane; the odd-even panel keeps every other cell, like a checkerboard.
    /// </summary>
    public class GridBuilder : IGeometryBuilder<Grid>
    {
        public PrimitiveInfo GetPrimitiveInfo(Grid descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(Grid descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            var h = descriptor.Size * 0.5f;
            var axis = descriptor.PlaneAxis;
            // The cross product of the mapped X and Y directions gives the plane's normal,
            // whichever plane PlaneAxis picks.
            var n = Vector3.Normalize(Vector3.Cross(axis.RemapFromXY(1, 0), axis.RemapFromXY(0, 1)));
            int columns = Math.Max(1, descriptor.ResolutionX), rows = Math.Max(1, descriptor.ResolutionY);
            if (descriptor.Panel == Grid.PanelType.OddEven)
            {
                for (int y = 0; y < rows; y++)
                {
                    for (int x = 0; x < columns; x++)
                    {
                        // Cells where x + y is odd are skipped; with 2 by 2 cells, only (0, 0) and
                        // (1, 1) are kept.
                        if (((x + y) & 1) != 0) continue;
                        var p = new int[4];
                        for (int k = 0; k < 4; k++)
                        {
                            // Corners k = 0 to 3 are (x, y), (x + 1, y), (x + 1, y + 1), (x, y +
                            // 1), which goes around the cell so that Quad splits it along a
                            // diagonal.
                            float u = (float)(x + (k == 1 || k == 2 ? 1 : 0)) / columns, v = (float)(y + (k >= 2 ? 1 : 0)) / rows;
                            p[k] = mesh.Vertex(axis.RemapFromXY((2 * u - 1) * h.X, (1 - 2 * v) * h.Y), n, new Vector2(u, v));
                        }
                        mesh.Quad(p[0], p[1], p[2], p[3]);
                    }
                }
                return;
            }
            // v = 0 maps to +h.Y, so the first row of the sheet is at the top of the plane.
            mesh.Sheet(columns, rows, (u, v) => MeshEmitter.Point(axis.RemapFromXY((2 * u - 1) * h.X, (1 - 2 * v) * h.Y), n));
        }
    }
}
