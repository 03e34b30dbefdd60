/*
 * Builds a ring through DiscShape.Build, like DiscBuilder, but forwards the descriptor's Extrude
 * value as the last argument.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Ring in the XY plane extruded along Z by Extrude.
    /// </summary>
    public class DiscZBuilder : IGeometryBuilder<DiscZ>
    {
        public PrimitiveInfo GetPrimitiveInfo(DiscZ descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(DiscZ descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            // Same arguments as DiscBuilder except Extrude in place of 0.0.
            DiscShape.Build(mesh, descriptor.Phase, descriptor.Cycles, descriptor.InnerRadius, descriptor.OuterRadius, descriptor.Flat,
                descriptor.Resolution, angle => 1.0f, descriptor.Extrude);
        }
    }
}
