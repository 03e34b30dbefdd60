/*
 * Static library of ray helpers exposed as nodes through the metadata attributes. It builds and
 * splits rays, derives rays from matrices and screen positions, moves a ray into an object's local
 * space, and tests a ray against spheres, rays, boxes, planes and triangles. Construction and
 * intersection methods hand straight to SharpDX's Ray, while the matrix-based ones do their own
 * work with Vector3.TransformCoordinate. Each method takes its inputs by value and keeps no state,
 * so calls can come in any order.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Library.Maths
{
    [ComVisible(false)]
    [FunctionLibrary("Rays")]
    public static class RayFunctions
    {
        [Metadata("flt.library.base.rays.join", "Ray", "Join", Author = "Seldavik", Help = "Builds a ray")]
        [Operator(false)]
        [Slicewise(false)]
        public static Ray RayJoin(Vector3 origin, [Default(0f, 0f, -1f)] Vector3 direction)
        {
            // The direction goes to SharpDX as given and is not normalized here, so with the
            // default (0, 0, -1) the ray points down negative Z.
            return new Ray(origin, direction);
        }

        [Metadata("flt.library.base.rays.split", "Ray", "Split", Author = "Seldavik", Help = "Splits a ray")]
        [Operator(false)]
        [Slicewise(false)]
        public static void RaySplit(Ray ray, out Vector3 position, out Vector3 direction)
        {
            position = ray.Position;
            direction = ray.Direction;
        }

        [Metadata("flt.library.base.rays.frommatrix", "AsRay", "Matrix", Author = "Seldavik", Help = "Builds a ray from a matrix, assuming affine without scaling")]
        [Operator(false)]
        [Slicewise(false)]
        public static Ray AsRayMatrix(Matrix input)
        {
            // A local point one unit along +Z; once transformed, its offset from the matrix
            // translation is the matrix's forward axis.
            Vector3 origin = new Vector3(0.0F, 0.0F, 1);
            // Elements 12 to 14 are the translation row of a SharpDX row-major matrix, which is
            // where the local origin lands.
            Vector3 offsetPosition = new Vector3(input[12], input[13], input[14]);
            // Normalizing strips any length from the transformed axis. With the identity matrix
            // the ray starts at (0, 0, 0) and points along (0, 0, 1).
            Vector3 forward = Vector3.Normalize((Vector3.TransformCoordinate(origin, input)) - offsetPosition);
            return new Ray(offsetPosition, forward);
        }

        [Metadata("flt.library.base.rays.transform", "RayTransform", "Object", Author = "Seldavik", Help = "Builds a ray")]
        [Operator(false)]
        [Slicewise(false)]
        public static Ray RayTransform(Ray input, Matrix objectTransform)
        {
            // Applying the inverse moves the ray from world space into the space of
            // objectTransform.
            var objectTransformInverse = Matrix.Invert(objectTransform);
            input.Position = Vector3.TransformCoordinate(input.Position, objectTransformInverse);
            // The direction is transformed as if it were a point, which picks up the inverse
            // translation; subtracting the transformed origin on the next lines cancels that, so
            // only rotation and scale act on it.
            Vector3 originalDirection = Vector3.TransformCoordinate(input.Direction, objectTransformInverse);
            Vector3 transformedOrigin = Vector3.TransformCoordinate(Vector3.Zero, objectTransformInverse);
            input.Direction = originalDirection - transformedOrigin;
            // Scaling in objectTransform changes the direction's length, so it is normalized
            // again; Ray is a struct and the modified copy is what gets returned.
            input.Direction.Normalize();
            return input;
        }

        [Metadata("flt.library.base.rays.fromscreenpoint", "AsRay", "Vector2", Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static Ray AsRay([Name("Position")] Vector2 p, [Name("View Projection")]  Matrix vp)
        {
            // Unprojecting the position at depth 0 and at depth 1 through the inverse
            // view-projection gives a near point and a far point on the same line of sight.
            Matrix invViewProj = Matrix.Invert(vp);
            // p is used as projected coordinates after the perspective divide, not as pixels;
            // GetPickRay below is the pixel-based variant.
            Vector3 point1 = new Vector3(p.X, p.Y, 0);
            Vector3 point2 = new Vector3(p.X, p.Y, 1);
            point1 = Vector3.TransformCoordinate(point1, invViewProj); // back into 3d space
            point2 = Vector3.TransformCoordinate(point2, invViewProj);
            // The ray starts at the near point and runs towards the far point.
            Vector3 rayDirection = point2 - point1;
            rayDirection.Normalize();
            return new Ray(point1, rayDirection);
        }

        [Metadata("flt.library.base.rays.getpickray", "GetPickRay", "Vector2", Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static Ray GetPickRay(int x, int y, int w, int h, Matrix viewProj)
        {
            // A viewport of w by h pixels from the top-left corner, with depth 0 to 1, lets
            // SharpDX map the pixel coordinates x and y through viewProj.
            var viewport = new Viewport(0, 0, w, h, 0, 1);
            return SharpDX.Ray.GetPickRay(x, y, viewport, viewProj);
        }

        [Metadata("flt.library.base.rays.intersectssphere", "RaySphere", "Intersection", Author = "Seldavik", Help = "Ray/Sphere intersection test")]
        [Operator(false)]
        [Slicewise(false)]
        public static bool IntersectsSphere(Ray ray, BoundingSphere sphere, out Vector3 IntersectionPoint)
        {
            // The sphere parameter is already a by-value copy, so handing it to SharpDX by ref
            // leaves the caller's value alone.
            return ray.Intersects(ref sphere,out IntersectionPoint);
        }

        [Metadata("flt.library.base.rays.intersectsray", "RayRay", "Intersection", Author = "Seldavik", Help = "Ray/Sphere intersection test")]
        [Operator(false)]
        [Slicewise(false)]
        public static bool IntersectsRay(Ray ray1, Ray ray2, out Vector3 IntersectionPoint)
        {
            return ray1.Intersects(ref ray2, out IntersectionPoint);
        }

        [Metadata("flt.library.base.rays.intersectsbox", "RayBox", "Intersection", Author = "Seldavik", Help = "Ray/Box intersection test")]
        [Operator(false)]
        [Slicewise(false)]
        public static bool IntersectsBox(Ray ray, BoundingBox box, out Vector3 IntersectionPoint)
        {
            return ray.Intersects(ref box, out IntersectionPoint);
        }

        [Metadata("flt.library.base.rays.intersectsboxtransformed", "RayBox", "Intersection", SubCategory = "Transformed", Author = "Seldavik", Help = "Ray/Box intersection test")]
        [Operator(false)]
        [Slicewise(false)]
        public static bool IntersectsBoxTransform(Ray ray, BoundingBox box, Matrix boxTransform, out Vector3 IntersectionPoint)
        {
            // These are the same inverse-transform steps as RayTransform. They put the ray in the
            // box's local space, so the axis-aligned test works for a box under any transform.
            var boxTransformInverse = Matrix.Invert(boxTransform);
            ray.Position = Vector3.TransformCoordinate(ray.Position, boxTransformInverse);
            Vector3 originalDirection = Vector3.TransformCoordinate(ray.Direction, boxTransformInverse);
            Vector3 transformedOrigin = Vector3.TransformCoordinate(Vector3.Zero, boxTransformInverse);
            // The direction is not normalized here. The intersection point comes back in the box's
            // local space, because it is not transformed by boxTransform afterwards.
            ray.Direction = originalDirection - transformedOrigin;
            return ray.Intersects(ref box, out IntersectionPoint);
        }

        [Metadata("flt.library.base.rays.intersectsplane", "RayPlane", "Intersection", Author = "Seldavik", Help = "Ray/Plane intersection test")]
        [Operator(false)]
        [Slicewise(false)]
        public static bool IntersectsPlane(Ray ray, Plane plane, out Vector3 intersectionPoint)
        {
            return ray.Intersects(ref plane, out intersectionPoint);
        }

        [Metadata("flt.library.base.rays.intersectstriangle", "RayTriangle", "Intersection", Author = "Seldavik", Help = "Ray/Triangle intersection test")]
        [Operator(false)]
        [Slicewise(false)]
        public static bool IntersectsTriangle(Ray ray, Vector3 vertex1, Vector3 vertex2, Vector3 vertex3, out Vector3 intersectionPoint)
        {
            // The three vertices form the triangle and are forwarded by ref, as the SharpDX
            // overload requires.
            return ray.Intersects(ref vertex1,ref vertex2, ref vertex3, out intersectionPoint);
        }




        /// <summary>
        /// Corners of a unit square centred on the origin in the z = 0 plane, listed in order
        /// around its edge.
        /// </summary>
        private static readonly Vector3[] quadVertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f,  0.5f, 0), new Vector3(-0.5f,  0.5f, 0) };

    }
}
