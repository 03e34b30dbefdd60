/*
 * Builds an octahedron by handing the six unit-axis points, eight triangles and descriptor.Size to
 * MeshEmitter.FlatSolid; GetPrimitiveInfo gets its counts by passing this builder to
 * MeshEmitter.Measure.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Octahedron of unit diameter scaled by Size, one flat-shaded face per side.
    /// </summary>
    public class OctahedronBuilder : IGeometryBuilder<Octahedron>
    {
        public PrimitiveInfo GetPrimitiveInfo(Octahedron descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(Octahedron descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            // The face lists index this array, so its order is fixed: 0 and 1 are +X and -X, 2 and
            // 3 are +Y and -Y, and 4 and 5 are +Z and -Z.
            var corners = new[] { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitZ };
            mesh.FlatSolid(corners, new[] { new[] { 0, 2, 4 }, new[] { 4, 2, 1 }, new[] { 1, 2, 5 }, new[] { 5, 2, 0 }, new[] { 0, 4, 3 }, new[] { 4, 1, 3 }, new[] { 1, 5, 3 }, new[] { 5, 0, 3 } }, descriptor.Size);
        }
    }
}
