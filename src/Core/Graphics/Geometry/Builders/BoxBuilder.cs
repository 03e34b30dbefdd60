/*
 * Emits six faces, each a 1 by 1 MeshEmitter sheet: 4 vertices and 2 triangles per face. That
 * makes 24 vertices and 12 triangles in all, since corners are repeated so that each face carries
 * its own normal.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Box centered on the origin, one quad of two triangles per side.
    /// </summary>
    public class BoxBuilder : IGeometryBuilder<Box>
    {
        public PrimitiveInfo GetPrimitiveInfo(Box descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(Box descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            var h = descriptor.Size * 0.5f;
            var axes = new[] { Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ };
            for (int a = 0; a < 3; a++)
            {
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    // Face normal along axis a with the given sign; u and v are the next two axes
                    // in cyclic order, spanning the face.
                    var n = axes[a] * sign;
                    var u = axes[(a + 1) % 3];
                    var v = axes[(a + 2) % 3];
                    // (n ± u ± v) has components of ±1, and multiplying by h component-wise puts
                    // corners at half the size; winding is left to MeshEmitter.Triangle.
                    mesh.Sheet(1, 1, (s, t) => MeshEmitter.Point((n + u * (2 * s - 1) + v * (1 - 2 * t)) * h, n));
                }
            }
        }
    }
}
