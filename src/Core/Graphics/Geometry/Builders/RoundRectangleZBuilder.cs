/*
 * Passes the radii, corner resolution, center flag, Depth and DepthOffset to
 * RoundRectangleShape.Build, which places a back face at DepthOffset and, when Depth is above
 * zero, a front face at DepthOffset + Depth joined to it by side walls. GetPrimitiveInfo measures
 * through MeshEmitter.Measure.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Rounded rectangle extruded along Z by Depth, starting at DepthOffset.
    /// </summary>
    public class RoundRectangleZBuilder : IGeometryBuilder<RoundRectangleZ>
    {
        public PrimitiveInfo GetPrimitiveInfo(RoundRectangleZ descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(RoundRectangleZ descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            RoundRectangleShape.Build(mesh, descriptor.InnerRadius, descriptor.OuterRadius, descriptor.CornerResolution, descriptor.EnableCenter, descriptor.Depth, descriptor.DepthOffset);
        }
    }
}
