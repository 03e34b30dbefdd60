/*
 * Puts four base corners on a circle of BaseRadius and an apex at Height, lowers all five by a
 * quarter of Height, and passes them with one square and four triangular faces to
 * MeshEmitter.FlatFaces.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Square pyramid standing on the XZ plane, moved down so its centroid is at the origin.
    /// </summary>
    public class PyramidBuilder : IGeometryBuilder<Pyramid>
    {
        public PrimitiveInfo GetPrimitiveInfo(Pyramid descriptor)
        {
            return MeshEmitter.Measure(this, descriptor);
        }

        public void Construct(Pyramid descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var mesh = new MeshEmitter(appendVertex, appendTriangle);
            float r = descriptor.BaseRadius, top = descriptor.Height;
            var corners = new Vector3[5];
            for (int k = 0; k < 4; k++)
            {
                // Starting at 45° puts the corners on the diagonals, so the base edges run along X
                // and Z.
                double angle = MathUtil.PiOverFour + k * MathUtil.PiOverTwo;
                corners[k] = new Vector3((float)Math.Cos(angle) * r, 0, (float)Math.Sin(angle) * r);
            }
            corners[4] = new Vector3(0, top, 0);
            // A quarter of the height is a square pyramid's centroid; with Height 2 the base ends
            // up at y -0.5 and the apex at 1.5.
            var lift = new Vector3(0, top * 0.25f, 0);
            for (int k = 0; k < corners.Length; k++)
                corners[k] -= lift;
            mesh.FlatFaces(corners, new[] { new[] { 0, 1, 2, 3 }, new[] { 0, 1, 4 }, new[] { 1, 2, 4 }, new[] { 2, 3, 4 }, new[] { 3, 0, 4 } });
        }
    }
}
