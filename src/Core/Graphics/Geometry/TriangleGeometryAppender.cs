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
    public class TriangleGeometryAppender : GeometryAppender
    {
        private int[] indices = new int[192];
        private int indexCount;

        /// <summary>
        /// Three indices per triangle.
        /// </summary>
        public int[] Indices { get { return indices; } }

        public int TotalIndexCount { get { return indexCount; } }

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
        public override void Reset()
        {
            base.Reset();
            indexCount = 0;
        }
    }
}
