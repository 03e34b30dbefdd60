/*
 * Builds a Delaunay triangulation incrementally: every input point is copied into a vertex array
 * that also holds three extra corners of an enclosing triangle, and the mesh starts as that one
 * triangle. Each point in turn removes the triangles whose circumcircle holds it, ToggleEdge keeps
 * only the outline of that hole, and the point is joined to each outline edge with
 * CounterClockwise fixing the winding. InCircumcircle and CounterClockwise both rest on the signed
 * area from Cross. Triangles still using an extra corner are removed before the result is written
 * out.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SharpDX;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Triangle
{
    [FunctionLibrary("VoronoiBuilderNodes"), ComVisible(false)]
    public static class VoronoiBuilderNodes
    {
        /// <summary>
        /// Delaunay triangulation of a 2d point set (Bowyer-Watson). Each output slice holds the
        /// indices of one counter-clockwise triangle into the input points; fewer than 3 points
        /// give no triangle.
        /// </summary>
        [Metadata("flt.library.triangle.builddelaunay", "BuildDelaunay", "Triangle", Author = "Seldavik", Help = "Delaunay triangulation of a point set"), Operator]
        public static void BuildDelaunay(Spread<Vector2> points, ref Spread<Int3> triangles)
        {
            int count = points.SliceCount;
            if (count < 3)
            {
                // The output is passed by ref, so its slice count is set to zero here rather than
                // left as it was.
                triangles.SliceCount = 0;
                return;
            }

            // Slots count, count + 1 and count + 2 hold the enclosing corners, so any index at or
            // above count marks a triangle to drop at the end.
            var vertices = new Vector2[count + 3];
            var min = points[0];
            var max = points[0];
            for (int i = 0; i < count; i++)
            {
                vertices[i] = points[i];
                min = Vector2.Min(min, points[i]);
                max = Vector2.Max(max, points[i]);
            }

            // A triangle far around every point starts the mesh; whatever still touches its
            // corners at the end is dropped.
            var center = (min + max) * 0.5f;
            // Twenty times the larger side of the bounding box, at least 1 so that identical
            // points still get a real triangle; points spanning 0..10 by 0..4 give 20 * 10 = 200.
            var extent = System.Math.Max(System.Math.Max(max.X - min.X, max.Y - min.Y), 1.0f) * 20.0f;
            vertices[count] = center + new Vector2(-extent, -extent);
            vertices[count + 1] = center + new Vector2(extent, -extent);
            vertices[count + 2] = center + new Vector2(0, extent);

            var mesh = new List<Int3> { new Int3(count, count + 1, count + 2) };
            var edges = new List<(int A, int B)>();

            for (int i = 0; i < count; i++)
            {
                edges.Clear();
                // Walking backwards lets RemoveAt drop the current triangle without shifting the
                // ones still to be checked.
                for (int t = mesh.Count - 1; t >= 0; t--)
                {
                    var tri = mesh[t];
                    if (InCircumcircle(vertices[tri.X], vertices[tri.Y], vertices[tri.Z], vertices[i]))
                    {
                        ToggleEdge(edges, tri.X, tri.Y);
                        ToggleEdge(edges, tri.Y, tri.Z);
                        ToggleEdge(edges, tri.Z, tri.X);
                        mesh.RemoveAt(t);
                    }
                }
                // The outline edges keep the direction they had in the removed triangles, so each
                // new triangle is passed through CounterClockwise.
                foreach (var edge in edges)
                    mesh.Add(CounterClockwise(vertices, new Int3(edge.A, edge.B, i)));
            }

            // The enclosing corners are not input points, so triangles touching them are removed.
            mesh.RemoveAll(tri => tri.X >= count || tri.Y >= count || tri.Z >= count);

            triangles.SliceCount = mesh.Count;
            for (int t = 0; t < mesh.Count; t++)
                triangles[t] = mesh[t];
        }

        /// <summary>
        /// Edges shared by two removed triangles cancel out, leaving the outline of the hole.
        /// </summary>
        private static void ToggleEdge(List<(int A, int B)> edges, int a, int b)
        {
            for (int e = 0; e < edges.Count; e++)
            {
                if ((edges[e].A == a && edges[e].B == b) || (edges[e].A == b && edges[e].B == a))
                {
                    edges.RemoveAt(e);
                    return;
                }
            }
            edges.Add((a, b));
        }

        private static float Cross(Vector2 a, Vector2 b, Vector2 c)
        {
            // Twice the signed area of a, b, c, positive when they turn counter-clockwise: (0,0),
            // (1,0), (0,1) gives 1 * 1 - 0 * 0 = 1.
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        private static Int3 CounterClockwise(Vector2[] vertices, Int3 tri)
        {
            // Swapping the last two corners reverses a clockwise triangle; a degenerate one with
            // zero area is returned unchanged.
            return Cross(vertices[tri.X], vertices[tri.Y], vertices[tri.Z]) < 0 ? new Int3(tri.X, tri.Z, tri.Y) : tri;
        }

        private static bool InCircumcircle(Vector2 a, Vector2 b, Vector2 c, Vector2 p)
        {
            double ax = a.X - p.X, ay = a.Y - p.Y;
            double bx = b.X - p.X, by = b.Y - p.Y;
            double cx = c.X - p.X, cy = c.Y - p.Y;
            // With p moved to the origin, this determinant's sign says whether p lies inside the
            // circle through a, b and c, computed in double to reduce rounding.
            double det = (ax * ax + ay * ay) * (bx * cy - cx * by)
                       - (bx * bx + by * by) * (ax * cy - cx * ay)
                       + (cx * cx + cy * cy) * (ax * by - bx * ay);
            // The sign of the determinant flips with the triangle's winding, so it is read against
            // the orientation; a point exactly on the circle gives 0 and counts as outside.
            return Cross(a, b, c) > 0 ? det > 0 : det < 0;
        }
    }
}
