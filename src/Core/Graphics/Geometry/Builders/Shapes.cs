/*
 * Shared mesh routines that primitive builders drive through a MeshEmitter: a swept surface with
 * optional end caps, flat or extruded rings, side walls along an XY polyline, rounded rectangles,
 * and icosahedron and dodecahedron tables. DiscShape and RoundRectangleShape emit their front and
 * back faces, then call Walls.Build for the sides. Several loops derive quad indices from the
 * first index Vertex returns, so they rely on Vertex returning consecutive indices.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Surfaces of revolution along an axis, shared by the cylinder builders.
    /// </summary>
    internal static class CylinderShape
    {
        /// <summary>
        /// Maps a point given as (radial x, along the axis, radial z) onto the axis.
        /// </summary>
        static Vector3 Map(Axis axis, float x, float along, float z)
        {
            // With Axis.X the along value becomes X and the radial x moves to Y, so (x 1, along 2,
            // z 0) gives (2, 1, 0); any other axis value is treated as Y.
            switch (axis)
            {
                case Axis.X: return new Vector3(along, x, z);
                case Axis.Z: return new Vector3(x, z, along);
                default: return new Vector3(x, along, z);
            }
        }

        public static void Build(MeshEmitter mesh, float radius1, float radius2, float length, float cycles, bool caps,
            int resolutionX, int resolutionY, float start, float offset, Axis axis)
        {
            // slope is the change of radius per unit of length, set to zero when length is zero so
            // nothing is divided by it. It becomes the normal's along component, so radius1 1,
            // radius2 0 and length 1 tilt the side normals toward the narrow end.
            float bottom = start + offset, slope = length == 0 ? 0 : (radius1 - radius2) / length;
            float sweep = MathUtil.TwoPi * cycles;
            // Cycles below 1 leave an open slice; the minimums keep the sheet from collapsing.
            int columns = Math.Max(3, resolutionX), rows = Math.Max(1, resolutionY);
            mesh.Sheet(columns, rows, (u, v) =>
            {
                float c = (float)Math.Cos(u * sweep), s = (float)Math.Sin(u * sweep);
                float r = MathUtil.Lerp(radius1, radius2, v);
                return MeshEmitter.Point(Map(axis, c * r, bottom + v * length, s * r), Vector3.Normalize(Map(axis, c, slope, s)));
            });

            if (!caps)
                return;

            for (int end = 0; end < 2; end++)
            {
                float along = bottom + end * length, r = end == 0 ? radius1 : radius2;
                var n = Map(axis, 0, end == 0 ? -1 : 1, 0);
                int center = mesh.Vertex(Map(axis, 0, along, 0), n, new Vector2(0.5f, 0.5f));
                // The ring is addressed from center + 1 onward, so no vertex may be emitted
                // between the center and the ring.
                int first = center + 1;
                // columns + 1 points are emitted, so with cycles 1 the last point repeats the
                // first and closes the fan.
                for (int i = 0; i <= columns; i++)
                {
                    float c = (float)Math.Cos(i * sweep / columns), s = (float)Math.Sin(i * sweep / columns);
                    mesh.Vertex(Map(axis, c * r, along, s * r), n, new Vector2(0.5f + 0.5f * c, 0.5f + 0.5f * s));
                }
                for (int i = 0; i < columns; i++)
                    mesh.Triangle(center, first + i, first + i + 1);
            }
        }
    }

    /// <summary>
    /// Rings in the XY plane, flat or extruded along Z, shared by the disc builders.
    /// </summary>
    internal static class DiscShape
    {
        public static void Build(MeshEmitter mesh, float phase, float cycles, float innerRadius, float outerRadius, bool flat,
            int resolution, Func<double, float> radiusScale, float extrude)
        {
            // steps + 1 angles give both ends of an open ring; with cycles 1 the last point
            // repeats the first.
            int steps = Math.Max(3, resolution);
            var inner = new Vector2[steps + 1];
            var outer = new Vector2[steps + 1];
            for (int i = 0; i <= steps; i++)
            {
                // phase and cycles count whole turns, so phase 0.25 starts the ring at 90°.
                double angle = MathUtil.TwoPi * (phase + cycles * i / steps);
                float scale = radiusScale(angle);
                // radiusScale scales both radii alike, so a result of 0 pulls both rings to the
                // center.
                var direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * scale;
                inner[i] = direction * innerRadius;
                outer[i] = direction * outerRadius;
            }

            float half = 0.5f * extrude;
            // Without extrusion a single -Z face is built at z 0; with it, a -Z face is built at
            // -half and a +Z face at +half.
            for (int side = 0; side < (extrude > 0 ? 2 : 1); side++)
            {
                var n = side == 0 ? -Vector3.UnitZ : Vector3.UnitZ;
                float z = side == 0 ? -half : half;
                // Vertices come in inner/outer pairs, so step i sits at first + 2i and first + 2i
                // + 1, and each quad joins pair i to pair i + 1.
                int first = -1;
                for (int i = 0; i <= steps; i++)
                {
                    for (int k = 0; k < 2; k++)
                    {
                        var p = k == 0 ? inner[i] : outer[i];
                        // Flat UVs project the point onto a square spanning the outer radius, with
                        // v flipped and a 1e-6 floor in case the radius is zero; otherwise u runs
                        // around the ring and v is 0 on the inside and 1 on the outside.
                        var uv = flat
                            ? new Vector2(0.5f + 0.5f * p.X / Math.Max(outerRadius, 1e-6f), 0.5f - 0.5f * p.Y / Math.Max(outerRadius, 1e-6f))
                            : new Vector2((float)i / steps, k);
                        int index = mesh.Vertex(new Vector3(p, z), n, uv);
                        if (first < 0) first = index;
                    }
                }
                for (int i = 0; i < steps; i++)
                    mesh.Quad(first + 2 * i, first + 2 * i + 1, first + 2 * i + 3, first + 2 * i + 2);
            }

            if (extrude > 0)
            {
                Walls.Build(mesh, outer, -half, half, true);
                if (innerRadius > 0)
                    Walls.Build(mesh, inner, -half, half, false);
            }
        }
    }

    /// <summary>
    /// Side walls along a polyline in the XY plane, from z0 to z1.
    /// </summary>
    internal static class Walls
    {
        public static void Build(MeshEmitter mesh, IList<Vector2> outline, float z0, float z1, bool outward)
        {
            // The center is the mean of all points, closing duplicate included, and it only
            // decides which way the normals point.
            var center = Vector2.Zero;
            foreach (var p in outline)
                center += p;
            center /= outline.Count;

            // Each segment gets four vertices of its own and one normal, so the walls are
            // flat-shaded; an outline of fewer than two points adds nothing.
            for (int i = 0; i + 1 < outline.Count; i++)
            {
                var a = outline[i];
                var b = outline[i + 1];
                var edge = b - a;
                // Zero-length segments are skipped; RoundRectangleShape's inner outline repeats
                // each arc center and relies on this skip.
                if (edge.LengthSquared() == 0)
                    continue;
                var n = Vector3.Normalize(new Vector3(edge.Y, -edge.X, 0));
                // (edge.Y, -edge.X) is the edge turned a quarter turn, flipped when its side of
                // the center disagrees with outward. For example, a (1,0) to b (0,1) around the
                // origin gives (1,1), which points away from the center and is kept when outward
                // is true.
                if ((Vector2.Dot(new Vector2(n.X, n.Y), (a + b) * 0.5f - center) < 0) == outward)
                    n = -n;
                // u is spread by point index, not by length, so uneven segments get equal shares
                // of the UV range.
                float u0 = (float)i / (outline.Count - 1), u1 = (float)(i + 1) / (outline.Count - 1);
                int i0 = mesh.Vertex(new Vector3(a, z0), n, new Vector2(u0, 0));
                int i1 = mesh.Vertex(new Vector3(b, z0), n, new Vector2(u1, 0));
                int i2 = mesh.Vertex(new Vector3(b, z1), n, new Vector2(u1, 1));
                int i3 = mesh.Vertex(new Vector3(a, z1), n, new Vector2(u0, 1));
                mesh.Quad(i0, i1, i2, i3);
            }
        }
    }

    /// <summary>
    /// Rectangles with rounded corners in the XY plane, shared by the round rectangle builders.
    /// </summary>
    internal static class RoundRectangleShape
    {
        public static void Build(MeshEmitter mesh, Vector2 innerRadius, float outerRadius, int cornerResolution, bool enableCenter,
            float depth, float depthOffset)
        {
            int steps = Math.Max(1, cornerResolution);
            var outline = new List<Vector2>();
            var corners = new List<Vector2>();
            var signs = new[] { new Vector2(1, 1), new Vector2(-1, 1), new Vector2(-1, -1), new Vector2(1, -1) };
            for (int c = 0; c < 4; c++)
            {
                var corner = innerRadius * signs[c];
                for (int i = 0; i <= steps; i++)
                {
                    // Corner c sweeps from c·90° to (c+1)·90° around innerRadius times its sign
                    // pair, going counter-clockwise from the +X,+Y corner. With innerRadius (1,
                    // 0.5), outerRadius 0.25 and one step, corner 0 gives (1.25, 0.5) and (1,
                    // 0.75), and corner 1 starts at (-1, 0.75), so the gap between them is the
                    // straight top edge.
                    double angle = MathUtil.PiOverTwo * (c + (double)i / steps);
                    outline.Add(corner + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * outerRadius);
                    // corners runs parallel to outline and holds the arc center of each rim point
                    // at the same index.
                    corners.Add(corner);
                }
            }
            // Repeating the first point closes the loop for the fan, the strip and the walls.
            outline.Add(outline[0]);
            corners.Add(corners[0]);

            var extent = innerRadius + new Vector2(outerRadius);
            Func<Vector2, Vector2> uv = p => new Vector2(0.5f + 0.5f * p.X / Math.Max(extent.X, 1e-6f), 0.5f - 0.5f * p.Y / Math.Max(extent.Y, 1e-6f));

            for (int side = 0; side < (depth > 0 ? 2 : 1); side++)
            {
                var n = side == 0 ? -Vector3.UnitZ : Vector3.UnitZ;
                float z = depthOffset + side * depth;
                // With the center enabled, a fan from the origin fills the whole shape; otherwise
                // a strip runs from each arc center to its rim point, which leaves the rectangle
                // between the arc centers open.
                if (enableCenter)
                {
                    int center = mesh.Vertex(new Vector3(0, 0, z), n, new Vector2(0.5f, 0.5f));
                    for (int i = 0; i < outline.Count; i++)
                        mesh.Vertex(new Vector3(outline[i], z), n, uv(outline[i]));
                    for (int i = 0; i + 1 < outline.Count; i++)
                        mesh.Triangle(center, center + 1 + i, center + 2 + i);
                }
                else
                {
                    int first = -1;
                    for (int i = 0; i < outline.Count; i++)
                    {
                        int index = mesh.Vertex(new Vector3(corners[i], z), n, uv(corners[i]));
                        mesh.Vertex(new Vector3(outline[i], z), n, uv(outline[i]));
                        if (first < 0) first = index;
                    }
                    for (int i = 0; i + 1 < outline.Count; i++)
                        mesh.Quad(first + 2 * i, first + 2 * i + 1, first + 2 * i + 3, first + 2 * i + 2);
                }
            }

            // Rim walls face outward; when the middle is open, walls along the arc centers face
            // inward to line the hole.
            if (depth > 0)
            {
                Walls.Build(mesh, outline, depthOffset, depthOffset + depth, true);
                if (!enableCenter)
                    Walls.Build(mesh, corners, depthOffset, depthOffset + depth, false);
            }
        }
    }

    /// <summary>
    /// Corners and faces of the icosahedron and of its dual, the dodecahedron.
    /// </summary>
    internal static class PlatonicShapes
    {
        const float Phi = 1.618034f;

        public static Vector3[] IcosahedronCorners()
        {
            var corners = new[]
            {
                new Vector3(-1, Phi, 0), new Vector3(1, Phi, 0), new Vector3(-1, -Phi, 0), new Vector3(1, -Phi, 0),
                new Vector3(0, -1, Phi), new Vector3(0, 1, Phi), new Vector3(0, -1, -Phi), new Vector3(0, 1, -Phi),
                new Vector3(Phi, 0, -1), new Vector3(Phi, 0, 1), new Vector3(-Phi, 0, -1), new Vector3(-Phi, 0, 1),
            };
            for (int i = 0; i < corners.Length; i++)
                corners[i] = Vector3.Normalize(corners[i]);
            return corners;
        }

        /// <summary>
        /// This must stay declared before DodecahedronFaces, because static initializers run in
        /// text order and BuildDodecahedronFaces reads this array, which would otherwise still be
        /// null.
        /// </summary>
        public static readonly int[][] IcosahedronFaces =
        {
            new[] { 0, 11, 5 }, new[] { 0, 5, 1 }, new[] { 0, 1, 7 }, new[] { 0, 7, 10 }, new[] { 0, 10, 11 },
            new[] { 1, 5, 9 }, new[] { 5, 11, 4 }, new[] { 11, 10, 2 }, new[] { 10, 7, 6 }, new[] { 7, 1, 8 },
            new[] { 3, 9, 4 }, new[] { 3, 4, 2 }, new[] { 3, 2, 6 }, new[] { 3, 6, 8 }, new[] { 3, 8, 9 },
            new[] { 4, 9, 5 }, new[] { 2, 4, 11 }, new[] { 6, 2, 10 }, new[] { 8, 6, 7 }, new[] { 9, 8, 1 },
        };

        /// <summary>
        /// One corner at the center of each icosahedron face.
        /// </summary>
        public static Vector3[] DodecahedronCorners()
        {
            // Each face center is the normalized sum of that face's three corners, so dodecahedron
            // corner f belongs to icosahedron face f.
            var ico = IcosahedronCorners();
            var corners = new Vector3[IcosahedronFaces.Length];
            for (int f = 0; f < corners.Length; f++)
                corners[f] = Vector3.Normalize(ico[IcosahedronFaces[f][0]] + ico[IcosahedronFaces[f][1]] + ico[IcosahedronFaces[f][2]]);
            return corners;
        }

        /// <summary>
        /// One pentagon around each icosahedron corner, through the centers of the five faces that
        /// meet there, in order around the corner.
        /// </summary>
        public static readonly int[][] DodecahedronFaces = BuildDodecahedronFaces();

        static int[][] BuildDodecahedronFaces()
        {
            var ico = IcosahedronCorners();
            var centers = DodecahedronCorners();
            var faces = new int[ico.Length][];
            for (int v = 0; v < ico.Length; v++)
            {
                var around = new List<int>();
                for (int f = 0; f < IcosahedronFaces.Length; f++)
                    if (Array.IndexOf(IcosahedronFaces[f], v) >= 0)
                        around.Add(f);

                var axis = ico[v];
                // The tangent is built against Y unless the corner lies within about 26° of the Y
                // axis; there X is used so the cross product stays well away from zero.
                var tangent = Vector3.Normalize(Vector3.Cross(axis, Math.Abs(axis.Y) < 0.9f ? Vector3.UnitY : Vector3.UnitX));
                var bitangent = Vector3.Cross(axis, tangent);
                // Sorting the face centers by angle in the tangent plane orders the pentagon
                // around the corner; which face comes first depends on the tangent.
                around.Sort((a, b) => Angle(centers[a], tangent, bitangent).CompareTo(Angle(centers[b], tangent, bitangent)));
                faces[v] = around.ToArray();
            }
            return faces;
        }

        static double Angle(Vector3 p, Vector3 tangent, Vector3 bitangent)
        {
            return Math.Atan2(Vector3.Dot(p, bitangent), Vector3.Dot(p, tangent));
        }
    }
}
