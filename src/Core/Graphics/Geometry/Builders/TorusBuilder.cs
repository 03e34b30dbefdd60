/*
 * Builds a torus around the Y axis as a MeshEmitter sheet in which u walks the ring and v walks
 * the tube, with at least three steps in each direction.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Torus around the Y axis.
    /// </summary>
    public class TorusBuilder : IGeometryBuilder<Torus>
    {
        public PrimitiveInfo GetPrimitiveInfo(Torus descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(Torus descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            float r = descriptor.Radius, tube = descriptor.TubeRadius;
            mesh.Sheet(Math.Max(3, descriptor.ResolutionX), Math.Max(3, descriptor.ResolutionY), (u, v) =>
            {
                float theta = u * MathUtil.TwoPi, phi = v * MathUtil.TwoPi;
                var ring = new Vector3((float)Math.Cos(theta), 0, (float)Math.Sin(theta));
                // ring is a horizontal unit vector orthogonal to UnitY, so n is already unit
                // length; u 0 and v 0.25 give n (0,1,0) and the point (Radius, TubeRadius, 0).
                var n = ring * (float)Math.Cos(phi) + Vector3.UnitY * (float)Math.Sin(phi);
                return MeshEmitter.Point(ring * r + n * tube, n);
            });
        }
    }
}
