/*
 * Gets the dodecahedron's corners and faces from PlatonicShapes and has MeshEmitter.FlatSolid emit
 * each face with its own normal, scaled to Size.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Dodecahedron of unit diameter scaled by Size, one flat-shaded face per side.
    /// </summary>
    public class DodecahedronBuilder : IGeometryBuilder<Dodecahedron>
    {
        public PrimitiveInfo GetPrimitiveInfo(Dodecahedron descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(Dodecahedron descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            // FlatSolid overwrites the elements of the corners array it is given.
            var corners = PlatonicShapes.DodecahedronCorners();
            mesh.FlatSolid(corners, PlatonicShapes.DodecahedronFaces, descriptor.Size);
        }
    }
}
