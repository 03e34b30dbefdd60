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
    public class QuadGeometryAppender : GeometryAppender
    {
        private Int4[] indices = new Int4[64];
        private int faceCount;

        /// <summary>
        /// The four vertex indices of each face.
        /// </summary>
        public Int4[] Indices { get { return indices; } }

        public int TotalFaceCount { get { return faceCount; } }

        public void AppendFace(Int4 face)
        {
            if (faceCount == indices.Length)
                Array.Resize(ref indices, faceCount * 2);
            indices[faceCount++] = face;
        }

        /// <summary>
        /// Forgets all vertices and faces and keeps the arrays for reuse.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            faceCount = 0;
        }
    }
}
