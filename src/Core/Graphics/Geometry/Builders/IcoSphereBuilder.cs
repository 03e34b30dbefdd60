/*
 * Starts from the icosahedron's 12 corners and 20 faces, and on each level splits every triangle
 * into four at its edge midpoints, pushed out onto the unit sphere. Afterwards it emits one vertex
 * per corner and one triangle per face. Midpoints are shared within a level through a dictionary,
 * so neighbouring faces reuse the same vertex.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Sphere from an icosahedron whose triangles are split Subdivisions times.
    /// </summary>
    public class IcoSphereBuilder : IGeometryBuilder<IcoSphere>
    {
        public PrimitiveInfo GetPrimitiveInfo(IcoSphere descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(IcoSphere descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            var corners = new System.Collections.Generic.List<Vector3>(PlatonicShapes.IcosahedronCorners());
            var faces = new System.Collections.Generic.List<int[]>(PlatonicShapes.IcosahedronFaces);
            // Each level multiplies the faces by four: one level gives 80 faces and 42 corners,
            // two give 320 faces and 162 corners.
            for (int level = 0; level < descriptor.Subdivisions; level++)
            {
                var middles = new System.Collections.Generic.Dictionary<long, int>();
                Func<int, int, int> middle = (a, c) =>
                {
                    // Sorting the pair makes the edges (a, c) and (c, a) give the same key; keys
                    // are unique only while corner indices stay below 100000.
                    long key = Math.Min(a, c) * 100000L + Math.Max(a, c);
                    int found;
                    if (!middles.TryGetValue(key, out found))
                    {
                        // The averaged point is normalized, so every new corner lies on the unit
                        // sphere.
                        corners.Add(Vector3.Normalize(corners[a] + corners[c]));
                        found = corners.Count - 1;
                        middles.Add(key, found);
                    }
                    return found;
                };
                var next = new System.Collections.Generic.List<int[]>();
                foreach (var f in faces)
                {
                    int ab = middle(f[0], f[1]), bc = middle(f[1], f[2]), ca = middle(f[2], f[0]);
                    next.Add(new[] { f[0], ab, ca });
                    next.Add(new[] { f[1], bc, ab });
                    next.Add(new[] { f[2], ca, bc });
                    // Three corner triangles plus the middle one, all listing their corners in the
                    // same order as the parent face.
                    next.Add(new[] { ab, bc, ca });
                }
                faces = next;
            }
            foreach (var corner in corners)
            {
                var n = Vector3.Normalize(corner);
                // u is the longitude, from atan2 shifted into 0 to 1, and v is the latitude, from
                // 0 at +Y to 1 at -Y; vertices are not split along the seam.
                var uv = new Vector2(0.5f + (float)(Math.Atan2(n.Z, n.X) / MathUtil.TwoPi), (float)(Math.Acos(n.Y) / Math.PI));
                // Vertices are added in corner order to a new emitter, so emitter index equals
                // corner index in the triangles below.
                mesh.Vertex(n * descriptor.Radius, n, uv);
            }
            foreach (var f in faces)
                mesh.Triangle(f[0], f[1], f[2]);
        }
    }
}
