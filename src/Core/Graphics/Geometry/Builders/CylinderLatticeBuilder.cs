/*
 * Emits Count cylinders with CylinderShape.Build into one mesh, each with the same radius at both
 * ends, one cycle and one segment along its length. Only the start position changes between them.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Row of Count equal cylinders along the axis, RepeatStep apart.
    /// </summary>
    public class CylinderLatticeBuilder : IGeometryBuilder<CylinderLattice>
    {
        public PrimitiveInfo GetPrimitiveInfo(CylinderLattice descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(CylinderLattice descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            // Center shifts the first cylinder back by half a length before Start is added.
            float start = (descriptor.Center ? -0.5f * descriptor.Length : 0.0f) + descriptor.Start;
            for (int i = 0; i < descriptor.Count; i++)
            {
                // Cylinder i begins at start + i * RepeatStep; for Count 3, RepeatStep 2 and start
                // 0, that gives 0, 2 and 4.
                CylinderShape.Build(mesh, descriptor.Radius, descriptor.Radius, descriptor.Length, 1.0f, descriptor.Caps,
                    descriptor.Resolution, 1, start + i * descriptor.RepeatStep, descriptor.Offset, descriptor.Axis);
            }
        }
    }
}
