/*
 * Gets the icosahedron's corners and faces from PlatonicShapes and has MeshEmitter.FlatSolid emit
 * them as twenty flat triangles, scaled to Size.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Icosahedron of unit diameter scaled by Size, one flat-shaded face per side.
    /// </summary>
    public class IcosahedronBuilder : IGeometryBuilder<Icosahedron>
    {
        public PrimitiveInfo GetPrimitiveInfo(Icosahedron descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(Icosahedron descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            // FlatSolid overwrites the elements of this array when it scales the corners.
            var corners = PlatonicShapes.IcosahedronCorners();
            mesh.FlatSolid(corners, PlatonicShapes.IcosahedronFaces, descriptor.Size);
        }
    }
}
