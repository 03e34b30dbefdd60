namespace SeldaVik.Graphics.Direct2D
{
    using System;
    using System.Runtime.InteropServices;

    using SharpDX.Direct2D1;
    using SharpDX;

    using SeldaVik.Core.Collections;
    using SeldaVik.Core.Graphics.Geometry;

    /// <summary>
    /// Generates triangles and fetches their shape ids.
    /// </summary>
    [ComVisible(false)]
    public partial class GeometryWithIdTesselationSink : TessellationSink
    {
        /// <summary>
        /// Triangle appender.
        /// </summary>
        private TriangleGeometryAppender vertexAppender;

        /// <summary>
        /// Gets or sets the shape identifier.
        /// </summary>
        /// <value>
        /// The shape identifier.
        /// </value>
        public int ShapeId { get; set; }

        /// <summary>
        /// Gets the vertex ids list.
        /// </summary>
        public StructList<int> VertexToShapeId
        {
            // The list holds one entry per appended vertex, so entry n is the shape id of vertex
            // n.
            get { return ids; }
        }
        /// <summary>
        /// Vertex to id array.
        /// </summary>
        private StructList<int> ids = new StructList<int>();

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="GeometryWithIdTesselationSink"/> class.
        /// </summary>
        /// <param name='vertexAppender'>
        /// Vertex appender.
        /// </param>
        public GeometryWithIdTesselationSink(TriangleGeometryAppender vertexAppender)
        {
            if (vertexAppender == null)
            {
                throw new ArgumentNullException("vertexAppender");
            }

            this.vertexAppender = vertexAppender;
        }

        /// <summary>
        /// Index of the next vertex.
        /// </summary>
        private int idx = 0;
        /// <summary>
        /// Current triangle.
        /// </summary>
        private int triangleid = 0;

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
                var tri = triangles[i];

                var normal = new SharpDX.Vector3(0, 0, -1);

                // Texture y marks triangle pairs. Triangle 0 gets 1, 0, 0 on its points and
                // triangle 1 gets 0, 1, 0, so both triangles of a pair share base value 0 and the
                // pair's odd value; the next pair uses 2 and 3.
                if (triangleid % 2 == 0)
                {
                    var tric = new SharpDX.Vector2(0.0f, triangleid + 0);
                    var tricc = new SharpDX.Vector2(0.0f, triangleid + 1);

                    vertexAppender.AppendVertex(
                        new SharpDX.Vector3(tri.Point1.X, tri.Point1.Y, 0.0f),
                        normal,
                        tricc
                    );

                    vertexAppender.AppendVertex(
                        new SharpDX.Vector3(tri.Point2.X, tri.Point2.Y, 0.0f),
                        normal,
                        tric
                    );

                    vertexAppender.AppendVertex(
                        new SharpDX.Vector3(tri.Point3.X, tri.Point3.Y, 0.0f),
                        normal,
                        tric
                    );
                }
                else
                {
                    var tric = new SharpDX.Vector2(0.0f, triangleid - 1);
                    var tricc = new SharpDX.Vector2(0.0f, triangleid + 0);

                    vertexAppender.AppendVertex(
                        new SharpDX.Vector3(tri.Point1.X, tri.Point1.Y, 0.0f),
                        normal,
                        tric
                    );

                    vertexAppender.AppendVertex(
                        new SharpDX.Vector3(tri.Point2.X, tri.Point2.Y, 0.0f),
                        normal,
                        tricc
                    );

                    vertexAppender.AppendVertex(
                        new SharpDX.Vector3(tri.Point3.X, tri.Point3.Y, 0.0f),
                        normal,
                        tric
                    );
                }

                // One id per vertex keeps VertexToShapeId the same length as the appended vertex
                // list.
                for (int j = 0; j < 3; ++j)
                {
                    ids.Add(ShapeId);
                }

                // The index order is fixed at idx, idx+2, idx+1 whatever the input winding.
                vertexAppender.AppendTriangle(new SharpDX.Int3(idx, idx + 2, idx + 1));

                idx += 3;
                triangleid++;
            }
        }

        /// <summary>
        /// Starts a new shape.
        /// </summary>
        public void NewShape()
        {
            // Only the pair numbering restarts per shape; idx keeps running because vertex indices
            // refer to the whole appended mesh.
            triangleid = 0;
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
