/*
 * Builds line strips for a descriptor, where each vertex carries two Vector3s and a float and each
 * strip is an array of vertex indices.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    public interface IGeometryLineStripBuilder<TDescriptor>
        where TDescriptor : PrimitiveDescriptorBase
    {
        void Construct(
            TDescriptor descriptor,
            Action<Vector3, Vector3, float> appendVertex,
            Action<int[]> appendStrip);
    }
}
