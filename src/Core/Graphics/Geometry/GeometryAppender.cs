using System;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Collects the vertices that a geometry builder emits. The arrays grow as needed and may be
    /// longer than the count; only the first TotalVertexCount vertices are valid.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class GeometryAppender
    {
        private Vector3[] positions = new Vector3[64];
        private Vector3[] normals = new Vector3[64];
        private Vector2[] textureCoordinates = new Vector2[64];
        private int vertexCount;

        public Vector3[] Positions { get { return positions; } }
        public Vector3[] Normals { get { return normals; } }
        public Vector2[] TextureCoordinates { get { return textureCoordinates; } }

        public int TotalVertexCount { get { return vertexCount; } }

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

        /// <summary>
        /// Forgets all vertices and keeps the arrays for reuse.
        /// </summary>
        public virtual void Reset()
        {
            vertexCount = 0;
        }
    }
}
