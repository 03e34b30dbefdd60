using System;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Sphere of latitude and longitude lines as quads; the faces at the poles have two corners in one place.
    /// </summary>
    public class SphereQuadBuilder
    {
        public void Construct(Sphere descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int4> appendQuad)
        {
            float r = descriptor.Radius;
            float longitude = MathUtil.TwoPi * descriptor.CyclesX;
            float latitude = MathUtil.Pi * descriptor.CyclesY;
            RectangleGridBuilder.Sheet(0, Math.Max(3, descriptor.ResolutionX), Math.Max(2, descriptor.ResolutionY), (u, v) =>
            {
                float theta = u * longitude, phi = v * latitude;
                var n = new Vector3((float)(Math.Sin(phi) * Math.Cos(theta)), (float)Math.Cos(phi), (float)(Math.Sin(phi) * Math.Sin(theta)));
                return Tuple.Create(n * r, n);
            }, appendVertex, appendQuad);
        }
    }
}
