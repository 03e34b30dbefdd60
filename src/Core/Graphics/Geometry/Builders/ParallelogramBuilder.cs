/*
 * Builds a six-sided box, each face a quad with four vertices of its own and one normal, by
 * passing unit-cube corners through a lambda that scales and shifts the lower and upper halves
 * separately. GetPrimitiveInfo takes its counts from MeshEmitter.Measure on this builder.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Box whose bottom (y &lt; 0) and top faces are each scaled and shifted on their own.
    /// </summary>
    public class ParallelogramBuilder : IGeometryBuilder<Parallelogram>
    {
        public PrimitiveInfo GetPrimitiveInfo(Parallelogram descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(Parallelogram descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            var h = descriptor.Size * 0.5f;
            // Corners arrive with each coordinate at ±1, so c.Y < 0 picks the bottom values; Size
            // (2,2,2) with BottomScale 1 and a zero shift leaves (-1,-1,-1) unchanged.
            Func<Vector3, Vector3> corner = c => c.Y < 0
                ? c * h * descriptor.BottomScale + descriptor.BottomShift
                : c * h * descriptor.TopScale + descriptor.TopShift;
            var axes = new[] { Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ };
            for (int a = 0; a < 3; a++)
            {
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    var n = axes[a] * sign;
                    var u = axes[(a + 1) % 3];
                    var v = axes[(a + 2) % 3];
                    var p = new Vector3[4];
                    for (int k = 0; k < 4; k++)
                        p[k] = corner(n + u * (k == 1 || k == 2 ? 1 : -1) + v * (k >= 2 ? 1 : -1));
                    var normal = Vector3.Normalize(Vector3.Cross(p[1] - p[0], p[3] - p[0]));
                    // Separate scaling or shifting of the halves can turn the cross product
                    // inward, so it is flipped when the face's diagonal midpoint lies behind it as
                    // seen from the midpoint of the two shifts.
                    if (Vector3.Dot(normal, (p[0] + p[2]) * 0.5f - (descriptor.BottomShift + descriptor.TopShift) * 0.5f) < 0)
                        normal = -normal;
                    int i0 = mesh.Vertex(p[0], normal, new Vector2(0, 1));
                    int i1 = mesh.Vertex(p[1], normal, new Vector2(1, 1));
                    int i2 = mesh.Vertex(p[2], normal, new Vector2(1, 0));
                    int i3 = mesh.Vertex(p[3], normal, new Vector2(0, 0));
                    mesh.Quad(i0, i1, i2, i3);
                }
            }
        }
    }
}
