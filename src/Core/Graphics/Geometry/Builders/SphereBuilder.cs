/*
 * Builds a sphere as a MeshEmitter sheet in which u sweeps longitude and v sweeps latitude from
 * the +Y pole, and each position is the unit normal scaled by Radius.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Sphere of latitude and longitude lines; cycles below 1 leave it open.
    /// </summary>
    public class SphereBuilder : IGeometryBuilder<Sphere>
    {
        public PrimitiveInfo GetPrimitiveInfo(Sphere descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(Sphere descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            float r = descriptor.Radius;
            float longitude = MathUtil.TwoPi * descriptor.CyclesX;
            float latitude = MathUtil.Pi * descriptor.CyclesY;
            // At least three columns and two rows keep the shape from collapsing.
            mesh.Sheet(Math.Max(3, descriptor.ResolutionX), Math.Max(2, descriptor.ResolutionY), (u, v) =>
            {
                float theta = u * longitude, phi = v * latitude;
                // phi is measured from +Y, so v 0 is the top pole; with full cycles, u 0.25 and v
                // 0.5 give n of about (0, 0, 1).
                var n = new Vector3((float)(Math.Sin(phi) * Math.Cos(theta)), (float)Math.Cos(phi), (float)(Math.Sin(phi) * Math.Sin(theta)));
                return MeshEmitter.Point(n * r, n);
            });
        }
    }
}
