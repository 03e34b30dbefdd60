/*
 * Contract for builders that report PrimitiveInfo for a descriptor and then emit geometry by
 * calling back with vertices as two Vector3s and a Vector2, and triangles as Int3 index triples.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    public interface IGeometryBuilder<TDescriptor>
        where TDescriptor : PrimitiveDescriptorBase
    {
        PrimitiveInfo GetPrimitiveInfo(TDescriptor descriptor);
    
        void Construct(
            TDescriptor descriptor,
            Action<Vector3, Vector3, Vector2> appendVertex,
            Action<Int3> appendTriangle);
    }
}
