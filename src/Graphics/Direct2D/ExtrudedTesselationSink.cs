namespace SeldaVik.Graphics.Direct2D
{
    using System;
    using System.Runtime.InteropServices;

    using SharpDX;
    using SharpDX.Direct2D1;

    using SeldaVik.Core.Graphics.Geometry;

    /// <summary>
    /// Extruded tesselation sink.
    /// </summary>
    [ComVisible(false)]
    public partial class ExtrudedTesselationSink : TessellationSink
    {
        TriangleGeometryAppender vertexAppender;

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public float Height = 1.0f;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtrudedTesselationSink"/> class.
        /// </summary>
        /// <param name='vertexAppender'>
        /// Vertex appender.
        /// </param>
        public ExtrudedTesselationSink(TriangleGeometryAppender vertexAppender)
        {
            if (vertexAppender == null)
            {
                throw new ArgumentNullException("vertexAppender");
            }

            this.vertexAppender = vertexAppender;
        }
        
        /// <summary>
        /// Adds the triangles.
        /// </summary>
        /// <param name='triangles'>
        /// Triangles.
        /// </param>
        public void AddTriangles(SharpDX.Direct2D1.Triangle[] triangles)
        {
            for (int i = 0; i < triangles.Length; i++)
            {
                // Each input triangle yields six vertices and no indices: a front cap at z =
                // -Height and a rear cap at z = +Height. A Height of 1 gives a slab 2 units thick.
                SharpDX.Direct2D1.Triangle triangle = triangles[i];

                SharpDX.Vector3 normalFront = new SharpDX.Vector3(0, 0, -1);
                SharpDX.Vector3 normalRear = new SharpDX.Vector3(0, 0, 1);
                // Both caps get a zero texture coordinate.
                SharpDX.Vector2 nulltc = new SharpDX.Vector2(0, 0);

                float depth = Height;

                vertexAppender.AppendVertex(new SharpDX.Vector3(triangle.Point1.X, triangle.Point1.Y, -depth), normalFront, nulltc);
                vertexAppender.AppendVertex(new SharpDX.Vector3(triangle.Point2.X, triangle.Point2.Y, -depth), normalFront, nulltc);
                vertexAppender.AppendVertex(new SharpDX.Vector3(triangle.Point3.X, triangle.Point3.Y, -depth), normalFront, nulltc);
                
                // Point2 is emitted before Point1 here, so the rear cap winds opposite to the
                // front cap and faces the other way, matching its +Z normal.
                vertexAppender.AppendVertex(new SharpDX.Vector3(triangle.Point2.X, triangle.Point2.Y, depth), normalRear, nulltc);
                vertexAppender.AppendVertex(new SharpDX.Vector3(triangle.Point1.X, triangle.Point1.Y, depth), normalRear, nulltc);
                vertexAppender.AppendVertex(new SharpDX.Vector3(triangle.Point3.X, triangle.Point3.Y, depth), normalRear, nulltc);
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

        public IDisposable Shadow { get; set; }

        #endregion
    }
}
