/*
 * Builds a flat ring in the XY plane through DiscShape.Build, scaling its radii at each angle by
 * the superformula of that angle; an extrusion of zero keeps it a single -Z face.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Disc whose radius follows the superformula of its angle.
    /// </summary>
    public class Superformula2dBuilder : IGeometryBuilder<Superformula2d>
    {
        public PrimitiveInfo GetPrimitiveInfo(Superformula2d descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(Superformula2d descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            var d = descriptor;
            DiscShape.Build(mesh, d.Phase, d.Cycles, d.InnerRadius, d.OuterRadius, d.Flat, d.Resolution, angle =>
            {
                // With M 0, A and B 1 and positive exponents, cos 0 is 1 and sin 0 is 0, so t1 =
                // 1, t2 = 0 and r = 1 at every angle, which gives a plain circle.
                double t1 = Math.Pow(Math.Abs(Math.Cos(d.M * angle / 4.0) / d.A), d.N2);
                double t2 = Math.Pow(Math.Abs(Math.Sin(d.M * angle / 4.0) / d.B), d.N3);
                double r = Math.Pow(t1 + t2, -1.0 / d.N1);
                // Zero or negative parameters can give NaN or infinity, and at those angles the
                // point collapses to the center.
                return double.IsNaN(r) || double.IsInfinity(r) ? 0.0f : (float)r;
            }, 0.0f);
        }
    }
}
