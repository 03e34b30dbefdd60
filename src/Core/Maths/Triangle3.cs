/*
 * Tests a triangle against an axis-aligned box by the separating axis method. The triangle is
 * moved so the box centre is the origin, then projected onto 13 candidate axes. It overlaps the
 * box only if no axis separates the two. Intersects builds the axes, and IntersectsTriangleAabbSat
 * checks one axis.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths.Spatial;

namespace SeldaVik.Core.Maths
{
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public struct Triangle3
    {
        public Vector3 p1, p2, p3;
        
        /// <summary>
        /// Test for triangle intersecting aabb using Separating Axis Theorem
        /// Performs 13 axis-aligned axis tests (true intersection requires all 13 tests pass).
        /// </summary>
        public bool Intersects(ref BoundingBox aabb)
        {
            // Works on a copy of this struct, so the stored vertices are not moved.
            var tri = this;
            tri.p1 -= aabb.Center();
            tri.p2 -= aabb.Center();
            tri.p3 -= aabb.Center();

            Vector3 aabbExtents = aabb.Size() * 0.5f;

            // These are unit edge directions. Crossing each with the box's x, y and z axes gives
            // nine axes; for example, x × e = (0, −e.Z, e.Y).
            Vector3 edget12 = Vector3.Normalize(tri.p2 - tri.p1);
            Vector3 edget23 = Vector3.Normalize(tri.p3 - tri.p2);
            Vector3 edget31 = Vector3.Normalize(tri.p1 - tri.p3);

            // axes arising from cross products of aabb normals and triangle edges
            // normal of x: 1, 0, 0
            var edget12xaxes = new Vector3(0.0f, -edget12.Z, edget12.Y);
            var edget23xaxes = new Vector3(0.0f, -edget23.Z, edget23.Y);
            var edget31xaxes = new Vector3(0.0f, -edget31.Z, edget31.Y);

            // normal of y: 0, 1, 0
            var edget12yaxes = new Vector3(edget12.Z, 0.0f, -edget12.X);
            var edget23yaxes = new Vector3(edget23.Z, 0.0f, -edget23.X);
            var edget31yaxes = new Vector3(edget31.Z, 0.0f, -edget31.X);

            // normal of z: 0, 0, 1
            var edget12zaxes = new Vector3(-edget12.Y, edget12.X, 0.0f);
            var edget23zaxes = new Vector3(-edget23.Y, edget23.X, 0.0f);
            var edget31zaxes = new Vector3(-edget31.Y, edget31.X, 0.0f);

            // axis tests
            if (
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, edget12xaxes) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, edget23xaxes) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, edget31xaxes) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, edget12yaxes) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, edget23yaxes) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, edget31yaxes) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, edget12zaxes) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, edget23zaxes) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, edget31zaxes) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, new Vector3(1, 0, 0)) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, new Vector3(0, 1, 0)) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, new Vector3(0, 0, 1)) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, Vector3.Cross(edget12, edget23))
               )
            {
                // Reached as soon as one axis separates the shapes, since the || chain skips the
                // remaining axes. The last axis tried is the triangle's normal, the cross of two
                // of its edges.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Perform axis test of Separating Axis Theorem
        /// </summary>
        /// <param name="v0">The v0.</param>
        /// <param name="v1">The v1.</param>
        /// <param name="v2">The v2.</param>
        /// <param name="aabbExtents">The aabb extents.</param>
        /// <param name="axis">The axis.</param>
        /// <returns>True if triangle/aabb overlap</returns>
        private bool IntersectsTriangleAabbSat(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 aabbExtents, Vector3 axis)
        {
            // Projects the three vertices onto axis; the triangle then covers [minp, maxp] along
            // it.
            float p0 = Vector3.Dot(v0, axis);
            float p1 = Vector3.Dot(v1, axis);
            float p2 = Vector3.Dot(v2, axis);

            // This is the box's projected half-size: each extent times the matching absolute axis
            // component, as Right, Up and ForwardLH are the unit x, y and z.
            float r = aabbExtents.X * Math.Abs(Vector3.Dot(Vector3.Right, axis))
                    + aabbExtents.Y * Math.Abs(Vector3.Dot(Vector3.Up, axis))
                    + aabbExtents.Z * Math.Abs(Vector3.Dot(Vector3.ForwardLH, axis));

            float maxp = Math.Max(p0, Math.Max(p1, p2));
            float minp = Math.Min(p0, Math.Min(p1, p2));

            // Positive only when the triangle's interval lies wholly on one side of the box
            // centre, where it is the gap from the centre. For axis (1,0,0), extents (1,1,1) and
            // vertex x values 2, 3, 4: maxdist = max(−4, 2) = 2 > r = 1, so the axis separates and
            // the result is false.
            float maxdist = Math.Max(-maxp, minp);

            // Equal values count as overlap, so touching shapes intersect.
            bool intersects = maxdist > r;
            return !intersects;
        }
    }
}
