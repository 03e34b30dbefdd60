/*
 * Builds a cylinder, or a cone when the two radii differ, by passing the descriptor's values to
 * CylinderShape.Build. The only value worked out here is where along the axis the shape starts.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Cylinder or cone along an axis, open or capped.
    /// </summary>
    public class CylinderBuilder : IGeometryBuilder<Cylinder>
    {
        public PrimitiveInfo GetPrimitiveInfo(Cylinder descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(Cylinder descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            // With Center, the start is -Length / 2, so a length of 4 runs from -2 to 2; otherwise
            // the shape runs from 0 to Length.
            CylinderShape.Build(mesh, descriptor.Radius1, descriptor.Radius2, descriptor.Length, descriptor.Cycles, descriptor.Caps,
                descriptor.ResolutionX, descriptor.ResolutionY, descriptor.Center ? -0.5f * descriptor.Length : 0.0f, descriptor.Offset, descriptor.Axis);
        }
    }
}
