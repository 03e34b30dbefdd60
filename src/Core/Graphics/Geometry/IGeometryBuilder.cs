/*
 * Descriptor-free builder contract in which Construct streams vertices and Int3 triangles into the
 * two caller callbacks.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    public interface IGeometryBuilder
    {
        void Construct(
            Action<Vector3, Vector3, Vector2> appendVertex,
            Action<Int3> appendTriangle);
    }
}
