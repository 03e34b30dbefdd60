/*
 * Passes four alternate corners of a cube, four triangles and descriptor.Size to
 * MeshEmitter.FlatSolid; GetPrimitiveInfo measures the result through MeshEmitter.Measure.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Tetrahedron of unit diameter scaled by Size, one flat-shaded face per side.
    /// </summary>
    public class TetrahedronBuilder : IGeometryBuilder<Tetrahedron>
    {
        public PrimitiveInfo GetPrimitiveInfo(Tetrahedron descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(Tetrahedron descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            // Any two of these corners differ in exactly two coordinates, so all six edges have
            // length 2√2 and the solid is regular.
            var corners = new[] { new Vector3(1, 1, 1), new Vector3(1, -1, -1), new Vector3(-1, 1, -1), new Vector3(-1, -1, 1) };
            mesh.FlatSolid(corners, new[] { new[] { 0, 1, 2 }, new[] { 0, 3, 1 }, new[] { 0, 2, 3 }, new[] { 1, 3, 2 } }, descriptor.Size);
        }
    }
}
