/*
 * Emits one triangle from P1, P2 and P3 with a shared face normal and UVs (0,0), (1,0) and (0,1).
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Single triangle of its three points.
    /// </summary>
    public class TriangleBuilder : IGeometryBuilder<Triangle>
    {
        public PrimitiveInfo GetPrimitiveInfo(Triangle descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(Triangle descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            // The normal follows the order P1, P2, P3 through the cross product, so swapping two
            // points reverses it; collinear points give a zero cross product before normalizing.
            var n = Vector3.Normalize(Vector3.Cross(descriptor.P2 - descriptor.P1, descriptor.P3 - descriptor.P1));
            int a = mesh.Vertex(descriptor.P1, n, new Vector2(0, 0));
            int b = mesh.Vertex(descriptor.P2, n, new Vector2(1, 0));
            int c = mesh.Vertex(descriptor.P3, n, new Vector2(0, 1));
            mesh.Triangle(a, b, c);
        }
    }
}
