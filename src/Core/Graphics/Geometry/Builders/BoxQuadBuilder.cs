/*
 * Builds the same six box faces as BoxBuilder but emits quads through RectangleGridBuilder.Sheet
 * instead of triangles through MeshEmitter. It does not implement IGeometryBuilder, so callers use
 * Construct directly.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Box centered on the origin, one quad per side.
    /// </summary>
    public class BoxQuadBuilder
    {
        public void Construct(Box descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int4> appendQuad)
        {
            var h = descriptor.Size * 0.5f;
            var axes = new[] { Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ };
            int first = 0;
            for (int a = 0; a < 3; a++)
            {
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    var n = axes[a] * sign;
                    // u is mirrored on the negative face; this puts that face's quad corners in
                    // the opposite order to the positive face's.
                    var u = axes[(a + 1) % 3] * sign;
                    var v = axes[(a + 2) % 3];
                    // first is advanced by Sheet's return value and passed as the base for the
                    // next face.
                    first += RectangleGridBuilder.Sheet(first, 1, 1,
                        (s, t) => Tuple.Create((n + u * (2 * s - 1) + v * (1 - 2 * t)) * h, n), appendVertex, appendQuad);
                }
            }
        }
    }
}
