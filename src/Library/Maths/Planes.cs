/*
 * Creates SharpDX planes and uses them: two constructors, a matrix transform, and a signed
 * evaluation of a point against a plane.
 */
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Library.Maths
{
    // PLANE FUNCTIONS
    [FunctionLibrary("Planes")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class PlanesFunctions
    {
        /// <summary>
        /// SharpDX takes the normal as given and sets D to −dot(normal, point). A point (0, 2, 0)
        /// with the default normal (0, 1, 0) gives D = −2.
        /// </summary>
        [Metadata("flt.library.base.plane.joinpointnormal", "Plane", "Join", SubCategory = "PointNormal", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Plane PlaneJoin(Vector3 point, [Default(0.0f, 1.0f, 0.0f)] Vector3 normal)
        { return new Plane(point, normal); }

        /// <summary>
        /// The vector becomes the plane's normal components, and w is used directly as D. PlaneJoin
        /// instead derives D from a point on the plane.
        /// </summary>
        [Metadata("flt.library.base.plane.joinpointw", "Plane", "Join", SubCategory = "Point W", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Plane PlaneJoinW(Vector3 point, float w)
        { return new Plane(point, w); }

        [Metadata("flt.library.base.plane.applytransform", "ApplyTransform", "Plane", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Plane TransformPlane(Plane plane, Matrix transform)
        { return Plane.Transform(plane, transform); }

        /// <summary>
        /// DotCoordinate returns dot(normal, point) + D. With the plane above, point (0, 5, 0)
        /// gives 3; the result is positive on the normal's side and 0 on the plane.
        /// </summary>
        [Metadata("flt.library.base.plane.dot", "DotProduct", "Plane", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static float DotPlane(Vector3 point, Plane plane)
        { return Plane.DotCoordinate(plane, point); }
    }
}
