/*
 * Emits one quad of Size in the PlaneAxis plane as a 1 x 1 MeshEmitter sheet, with all four
 * corners sharing one normal.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Single quad in its plane.
    /// </summary>
    public class QuadBuilder : IGeometryBuilder<Quad>
    {
        public PrimitiveInfo GetPrimitiveInfo(Quad descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(Quad descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            var h = descriptor.Size * 0.5f;
            var axis = descriptor.PlaneAxis;
            // The normal is the cross product of the plane's mapped X and Y directions; v runs
            // downward, so v 0 is the +h.Y edge.
            var n = Vector3.Normalize(Vector3.Cross(axis.RemapFromXY(1, 0), axis.RemapFromXY(0, 1)));
            mesh.Sheet(1, 1, (u, v) => MeshEmitter.Point(axis.RemapFromXY((2 * u - 1) * h.X, (1 - 2 * v) * h.Y), n));
        }
    }
}
