/*
 * Builds a disc or ring by passing the descriptor's values to DiscShape.Build. It differs from
 * DiscZBuilder only in the last argument.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Flat ring in the XY plane from InnerRadius to OuterRadius.
    /// </summary>
    public class DiscBuilder : IGeometryBuilder<Disc>
    {
        public PrimitiveInfo GetPrimitiveInfo(Disc descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(Disc descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            // The lambda returns 1 for every angle, and 0.0 is passed where DiscZBuilder passes
            // Extrude.
            DiscShape.Build(mesh, descriptor.Phase, descriptor.Cycles, descriptor.InnerRadius, descriptor.OuterRadius, descriptor.Flat,
                descriptor.Resolution, angle => 1.0f, 0.0f);
        }
    }
}
