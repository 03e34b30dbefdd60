/*
 * Builds quad-based geometry into a single shared QuadGeometryAppender that is reset at the start
 * of every call and returned filled. Because both methods reuse one appender, the object a caller
 * receives is overwritten by the next call on this instance. A rectangle or sphere descriptor is
 * passed to its quad builder, which writes vertices and faces through the appender's callbacks.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Graphics.Geometry.Quads;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [SeldaVik.Runtime.Attributes.ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Generators3dQuads
    {
        /// <summary>
        /// One appender is reused across calls instead of allocating a new one; Reset clears the
        /// previous geometry.
        /// </summary>
        QuadGeometryAppender appender = new QuadGeometryAppender();

        [Metadata("flt.library.graphics.builders.primitives.quad", "Rectangle", "Generator", SubCategory = "Quadrilateral", Author = "daldetro", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public QuadGeometryAppender Rectangle([Default(1f)] Vector2 size, PlaneAxis planeAxis)
        {
            appender.Reset();
            var q = new Quad(size);
            q.PlaneAxis = planeAxis;
            var qgb = new RectangleQuadBuilder();
            // The builder fills the appender through these method-group callbacks;
            // appender.AppendFace receives the faces.
            qgb.Construct(q, appender.AppendVertex, appender.AppendFace);
            return appender;
        }

        [Metadata("flt.library.graphics.builders.primitives.sphere.quad", "Sphere", "Generator", SubCategory = "Quadrilateral", Author = "daldetro", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public QuadGeometryAppender Sphere([Default(0.5f)] float radius, float cyclesX = 1, float cyclesY = 1, int resolutionX = 16, int resolutionY = 16)
        {
            appender.Reset();
            SeldaVik.Core.Graphics.Geometry.Sphere sphere = new SeldaVik.Core.Graphics.Geometry.Sphere()
            {
                Radius = radius,
                CyclesX = cyclesX,
                CyclesY = cyclesY,
                ResolutionX = resolutionX,
                ResolutionY = resolutionY
            };
            var qgb = new SphereQuadBuilder();
            qgb.Construct(sphere, appender.AppendVertex, appender.AppendFace);
            return appender;
        }
    }
}
