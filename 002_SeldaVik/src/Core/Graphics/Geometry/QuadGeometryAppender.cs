using System;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Collects the vertices and quad faces that a quad geometry builder emits. The arrays grow as
    /// needed and may be longer than the counts; only the first TotalVertexCount vertices and
    /// TotalFaceCount faces are valid.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class QuadGeometryAppender
    {
        private Vector3[] positions = new Vector3[64];
        private Vector3[] normals = new Vector3[64];
        private Vector2[] textureCoordinates = new Vector2[64];
        private Int4[] indices = new Int4[64];
        private int vertexCount;
        private int faceCount;

        public Vector3[] Positions { get { return positions; } }
        public Vector3[] Normals { get { return normals; } }
        public Vector2[] TextureCoordinates { get { return textureCoordinates; } }

        /// <summary>
        /// The four vertex indices of each face.
        /// </summary>
        public Int4[] Indices { get { return indices; } }

        public int TotalVertexCount { get { return vertexCount; } }
        public int TotalFaceCount { get { return faceCount; } }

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

        public void AppendFace(Int4 face)
        {
            if (faceCount == indices.Length)
                Array.Resize(ref indices, faceCount * 2);
            indices[faceCount++] = face;
        }

        /// <summary>
        /// Forgets all vertices and faces and keeps the arrays for reuse.
        /// </summary>
        public void Reset()
        {
            vertexCount = 0;
            faceCount = 0;
        }
    }
}
