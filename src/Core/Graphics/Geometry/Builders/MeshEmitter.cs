using System;
using System.Collections.Generic;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Numbers the vertices a builder emits and orders each triangle so that it faces the way its
    /// vertex normals point (clockwise seen from the front, as Direct3D culls by default).
    /// </summary>
    internal sealed class MeshEmitter
    {
        private readonly Action<Vector3, Vector3, Vector2> appendVertex;
        private readonly Action<Int3> appendTriangle;
        private readonly List<Vector3> positions = new List<Vector3>();
        private readonly List<Vector3> normals = new List<Vector3>();

        public MeshEmitter(Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            this.appendVertex = appendVertex;
            this.appendTriangle = appendTriangle;
        }

        public int Vertex(Vector3 position, Vector3 normal, Vector2 uv)
        {
            appendVertex(position, normal, uv);
            positions.Add(position);
            normals.Add(normal);
            return positions.Count - 1;
        }

        public void Triangle(int a, int b, int c)
        {
            var facing = Vector3.Cross(positions[b] - positions[a], positions[c] - positions[a]);
            var normal = normals[a] + normals[b] + normals[c];
            if (Vector3.Dot(facing, normal) > 0.0f)
                appendTriangle(new Int3(a, c, b));
            else
                appendTriangle(new Int3(a, b, c));
        }

        public void Quad(int a, int b, int c, int d)
        {
            Triangle(a, b, c);
            Triangle(a, c, d);
        }

        /// <summary>
        /// A (columns + 1) x (rows + 1) sheet of vertices from surface(u, v), both running 0 to 1,
        /// joined by two triangles per cell.
        /// </summary>
        public void Sheet(int columns, int rows, Func<float, float, Tuple<Vector3, Vector3>> surface)
        {
            int start = positions.Count;
            for (int y = 0; y <= rows; y++)
            {
                for (int x = 0; x <= columns; x++)
                {
                    float u = (float)x / columns, v = (float)y / rows;
                    var point = surface(u, v);
                    Vertex(point.Item1, point.Item2, new Vector2(u, v));
                }
            }
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < columns; x++)
                {
                    int i = start + y * (columns + 1) + x;
                    Quad(i, i + 1, i + columns + 2, i + columns + 1);
                }
            }
        }

        /// <summary>
        /// Faces of a convex polyhedron around the origin, each with its own flat normal and a fan of
        /// triangles.
        /// </summary>
        public void FlatFaces(Vector3[] corners, int[][] faces)
        {
            foreach (var face in faces)
            {
                var center = Vector3.Zero;
                foreach (var i in face)
                    center += corners[i];
                center /= face.Length;
                var normal = Vector3.Normalize(Vector3.Cross(corners[face[1]] - corners[face[0]], corners[face[2]] - corners[face[0]]));
                if (Vector3.Dot(normal, center) < 0)
                    normal = -normal;
                int first = positions.Count;
                for (int k = 0; k < face.Length; k++)
                {
                    float angle = MathUtil.TwoPi * k / face.Length;
                    Vertex(corners[face[k]], normal, new Vector2(0.5f + 0.5f * (float)Math.Cos(angle), 0.5f + 0.5f * (float)Math.Sin(angle)));
                }
                for (int k = 1; k < face.Length - 1; k++)
                    Triangle(first, first + k, first + k + 1);
            }
        }

        /// <summary>
        /// Flat faces of a solid whose corners lie on the unit sphere once normalized: they are
        /// scaled to a diameter of 1, then by size.
        /// </summary>
        public void FlatSolid(Vector3[] corners, int[][] faces, Vector3 size)
        {
            for (int k = 0; k < corners.Length; k++)
                corners[k] = Vector3.Normalize(corners[k]) * 0.5f * size;
            FlatFaces(corners, faces);
        }

        public static Tuple<Vector3, Vector3> Point(Vector3 position, Vector3 normal)
        {
            return Tuple.Create(position, normal);
        }

        /// <summary>
        /// Counts what the builder emits for the descriptor and bounds its positions.
        /// </summary>
        public static PrimitiveInfo Measure<T>(IGeometryBuilder<T> builder, T descriptor) where T : PrimitiveDescriptorBase
        {
            int vertexCount = 0, indexCount = 0;
            var min = new Vector3(float.MaxValue);
            var max = new Vector3(float.MinValue);
            builder.Construct(descriptor,
                (p, n, uv) => { vertexCount++; min = Vector3.Min(min, p); max = Vector3.Max(max, p); },
                t => indexCount += 3);
            return new PrimitiveInfo(vertexCount, indexCount, vertexCount == 0 ? new BoundingBox() : new BoundingBox(min, max));
        }
    }
}
