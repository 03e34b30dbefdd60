namespace SeldaVik.Graphics.Direct2D
{
    using System;
    using System.Runtime.InteropServices;

    using SharpDX;
    using SharpDX.Direct2D1;
    using SharpDX.Mathematics.Interop;

    using SeldaVik.Core.Graphics.Geometry;

    /// <summary>
    /// Extruded outline sink: turns each line of a simplified outline into a wall between the caps
    /// that <see cref="ExtrudedTesselationSink"/> emits.
    /// </summary>
    [ComVisible(false)]
    public class ExtrudedGeometryOutlineSink : SimplifiedGeometrySink
    {
        TriangleGeometryAppender vertexAppender;

        Vector2 figureStart;
        Vector2 currentPoint;

        /// <summary>
        /// Half the thickness of the wall, the same as the caps' height.
        /// </summary>
        public float Height = 1.0f;

        public ExtrudedGeometryOutlineSink(TriangleGeometryAppender vertexAppender)
        {
            if (vertexAppender == null)
            {
                throw new ArgumentNullException("vertexAppender");
            }

            this.vertexAppender = vertexAppender;
        }

        /// <summary>
        /// Each segment yields six vertices and no indices: two triangles from z = -Height to
        /// z = +Height, facing away from the segment's right-hand side.
        /// </summary>
        void AddWall(Vector2 p0, Vector2 p1)
        {
            var direction = p1 - p0;
            if (direction.LengthSquared() == 0.0f)
                return;

            var normal = Vector3.Normalize(new Vector3(direction.Y, -direction.X, 0.0f));
            var nulltc = new Vector2(0, 0);
            float depth = Height;

            vertexAppender.AppendVertex(new Vector3(p0, -depth), normal, nulltc);
            vertexAppender.AppendVertex(new Vector3(p1, -depth), normal, nulltc);
            vertexAppender.AppendVertex(new Vector3(p1, depth), normal, nulltc);

            vertexAppender.AppendVertex(new Vector3(p0, -depth), normal, nulltc);
            vertexAppender.AppendVertex(new Vector3(p1, depth), normal, nulltc);
            vertexAppender.AppendVertex(new Vector3(p0, depth), normal, nulltc);
        }

        public void BeginFigure(RawVector2 startPoint, FigureBegin figureBegin)
        {
            figureStart = startPoint;
            currentPoint = startPoint;
        }

        public void AddLines(RawVector2[] points)
        {
            for (int i = 0; i < points.Length; i++)
            {
                Vector2 point = points[i];
                AddWall(currentPoint, point);
                currentPoint = point;
            }
        }

        /// <summary>
        /// The outline is simplified to lines, so curves only close the gap to their end point.
        /// </summary>
        public void AddBeziers(BezierSegment[] beziers)
        {
            for (int i = 0; i < beziers.Length; i++)
            {
                Vector2 point = beziers[i].Point3;
                AddWall(currentPoint, point);
                currentPoint = point;
            }
        }

        public void EndFigure(FigureEnd figureEnd)
        {
            if (figureEnd == FigureEnd.Closed)
            {
                AddWall(currentPoint, figureStart);
            }
            currentPoint = figureStart;
        }

        public void SetFillMode(FillMode fillMode)
        {
        }

        public void SetSegmentFlags(PathSegment vertexFlags)
        {
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }

        #region ICallbackable Members

        public IDisposable Shadow { get; set; }

        #endregion
    }
}
