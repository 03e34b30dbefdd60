using System;
using System.Runtime.InteropServices;
using SharpDX;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Timeline
{
    /// <summary>
    /// Turns a triangulated 2d point set into a flat geometry in the XY plane; only the last
    /// geometry built is kept, and it is released before the next build and on disposal.
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class MeshToGeometry : IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private IDisposable geometry;

        public MeshToGeometry(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }

            this.graphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// Texture coordinates span the bounds of the points, (0,0) at the lowest corner.
        /// </summary>
        [Metadata("flt.library.graphics.d3d11.geometry.triangle.mesh", "DelaunayToGeometry", "Direct3D11", SubCategory = "Geometry", Author = "Seldavik", Help = "Geometry from a triangulated point set")]
        [Operator(false)]
        [IfAnyChanged]
        public Geometry DelaunayToGeometry(Spread<Vector2> points, Spread<Int3> triangles)
        {
            Dispose();

            var min = points.SliceCount > 0 ? points[0] : Vector2.Zero;
            var max = min;
            for (int i = 0; i < points.SliceCount; i++)
            {
                min = Vector2.Min(min, points[i]);
                max = Vector2.Max(max, points[i]);
            }
            var size = Vector2.Max(max - min, new Vector2(float.Epsilon));

            var factory = this.graphicsDevice.GeometryFactory;
            var appender = factory.AcquireAppender();
            for (int i = 0; i < points.SliceCount; i++)
            {
                var p = points[i];
                appender.AppendVertex(new Vector3(p, 0), -Vector3.UnitZ, (p - min) / size);
            }
            for (int t = 0; t < triangles.SliceCount; t++)
            {
                appender.AppendTriangle(triangles[t]);
            }

            var result = factory.FromTriangleAppender(appender, false, out geometry);
            factory.ReleaseAppender(appender);
            return result;
        }

        public void Dispose()
        {
            if (geometry != null)
            {
                geometry.Dispose();
                geometry = null;
            }
        }
    }
}
