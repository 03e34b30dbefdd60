/*
 * Builds line geometry for a descriptor by appending Vector3 vertices and index pairs, one pair
 * per segment.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    public interface IGeometryLineBuilder<TDescriptor>
        where TDescriptor : PrimitiveDescriptorBase
    {
        void Construct(
            TDescriptor descriptor,
            Action<Vector3> appendVertex,
            Action<int, int> appendSegment);
    }
}
