using System;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Collects the vertices and triangles that a geometry builder emits. The arrays grow as
    /// needed and may be longer than the counts; only the first TotalVertexCount vertices and
    /// TotalIndexCount indices are valid.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TriangleGeometryAppender
    {
        private Vector3[] positions = new Vector3[64];
        private Vector3[] normals = new Vector3[64];
        private Vector2[] textureCoordinates = new Vector2[64];
        private int[] indices = new int[192];
        private int vertexCount;
        private int indexCount;

        public Vector3[] Positions { get { return positions; } }
        public Vector3[] Normals { get { return normals; } }
        public Vector2[] TextureCoordinates { get { return textureCoordinates; } }

        /// <summary>
        /// Three indices per triangle.
        /// </summary>
        public int[] Indices { get { return indices; } }

        public int TotalVertexCount { get { return vertexCount; } }
        public int TotalIndexCount { get { return indexCount; } }

        public void AppendVertex(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            if (vertexCount == positions.Length)
            {
                Array.Resize(ref positions, vertexCount * 2);
                Array.Resize(ref normals, vertexCount * 2);
                Array.Resize(ref textureCoordinates, vertexCount * 2);
            }
            positions[vertexCount] = position;
            normals[vertexCount] = normal;
            textureCoordinates[vertexCount] = textureCoordinate;
            vertexCount++;
        }

        public void AppendTriangle(Int3 triangle)
        {
            if (indexCount + 3 > indices.Length)
                Array.Resize(ref indices, indices.Length * 2);
            indices[indexCount++] = triangle.X;
            indices[indexCount++] = triangle.Y;
            indices[indexCount++] = triangle.Z;
        }

        /// <summary>
        /// Forgets all vertices and triangles and keeps the arrays for reuse.
        /// </summary>
        public void Reset()
        {
            vertexCount = 0;
            indexCount = 0;
        }
    }
}
