namespace SeldaVik.Graphics.Direct2D
{
    using System;
    using SharpDX.Direct2D1;
    using SharpDX;
    using System.Runtime.InteropServices;
    using SeldaVik.Core.Graphics.Geometry;

    /// <summary>
    /// Geometry tesselation sink.
    /// </summary>
    [ComVisible(false)]
    public partial class GeometryTesselationSink : TessellationSink
    {
        /* 
         * Vertex appender.
         */
        private TriangleGeometryAppender vertexAppender;
        
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="GeometryTesselationSink"/> class.
        /// </summary>
        /// <param name='vertexAppender'>
        /// Vertex appender.
        /// </param>
        public GeometryTesselationSink(TriangleGeometryAppender vertexAppender)
        {
            if (vertexAppender == null)
            {
                throw new ArgumentNullException("vertexAppender");
            }

            this.vertexAppender = vertexAppender;
        }
        
        /* 
         * Index of the next vertex.
         */
        private int idx = 0;
        
        /// <summary>
        /// Adds the triangles.
        /// </summary>
        /// <param name='triangles'>
        /// Triangles.
        /// </param>
        public void AddTriangles(SharpDX.Direct2D1.Triangle[] triangles)
        {
            // Every vertex gets the same zero texture coordinate.
            var uv = SharpDX.Vector2.Zero;

            for (int i = 0; i < triangles.Length; i++)
            {
                var tri = triangles[i];

                var p1 = (SharpDX.Vector2)tri.Point1;
                var p2 = (SharpDX.Vector2)tri.Point2;
                var p3 = (SharpDX.Vector2)tri.Point3;

                // This cross-product sign decides the index order of the first triangle. For p1
                // (0,0), p2 (1,0), p3 (0,1) it is 0*(-1) - 1*1 = -1, so isCW is false and the
                // order stays idx, idx+1, idx+2.
                bool isCW = (p2.Y - p1.Y) * (p3.X - p2.X) - (p2.X - p1.X) * (p3.Y - p2.Y) > 0;

                var normal = new SharpDX.Vector3(0, 0, -1);

                // Each input triangle adds three new vertices; none are shared, so idx always
                // advances by exactly 3.
                vertexAppender.AppendVertex(new SharpDX.Vector3(p1, 0.0f), normal, uv);
                vertexAppender.AppendVertex(new SharpDX.Vector3(p2, 0.0f), normal, uv);
                vertexAppender.AppendVertex(new SharpDX.Vector3(p3, 0.0f), normal, uv);

                if (isCW)
                {
                    vertexAppender.AppendTriangle(new SharpDX.Int3(idx, idx + 2, idx + 1));
                }
                else
                {
                    vertexAppender.AppendTriangle(new SharpDX.Int3(idx, idx + 1, idx + 2));
                }

                // A second triangle over the same three vertices is always appended, with the
                // opposite order of the first one.
                vertexAppender.AppendTriangle(isCW ? new SharpDX.Int3(idx, idx + 1, idx + 2) : new SharpDX.Int3(idx, idx + 2, idx + 1));

                idx += 3;
            }
        }

        /// <summary>
        /// Closes the sink.
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
        }

        #region ICallbackable Members

        /// <summary>
        /// Gets or sets the shadow pointer.
        /// </summary>
        /// <value>
        /// The shadow.
        /// </value>
        public IDisposable Shadow { get; set; }

        #endregion
    }
}
