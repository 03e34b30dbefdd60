/*
 * Builds SharpDX BoundingFrustum values from matrices and exposes their queries as library
 * functions. These cover plane extraction, containment tests against spheres, points and boxes,
 * the visible size at a depth, and the camera shift that frames a box. Either join function
 * produces the frustum, and the other functions only read it.
 */
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SharpDX;
using System;

namespace SeldaVik.Library.Maths
{
    // FRUSTUM FUNCTIONS
    [FunctionLibrary("Frustum")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class FrustumFunctions
    {
        [Metadata("flt.library.base.frustum.joinmatrix", "Frustum", "Join", Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static BoundingFrustum JoinFrustum(Matrix Matrix)
        { return new BoundingFrustum(Matrix); }

        /// <summary>
        /// View is multiplied before Projection, following SharpDX's row-vector convention in which
        /// points pass through the view first. Reversing the product would describe a different
        /// frustum.
        /// </summary>
        [Metadata("flt.library.base.frustum.joinvp", "Frustum", "Join", SubCategory = "View Projection", Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static BoundingFrustum JoinFrustum(Matrix View, Matrix Projection)
        { return new BoundingFrustum(View * Projection); }

        /// <summary>
        /// Front and Back receive the frustum's Near and Far planes. The other four outputs keep
        /// the frustum's own names.
        /// </summary>
        [Metadata("flt.library.base.frustum.getplanes", "FrustumPlanes", "Split", Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static void SplitFrustumPlanes(BoundingFrustum Frustum, out Plane Top, out Plane Bottom, out Plane Left, out Plane Right, out Plane Front, out Plane Back)
        { Top = Frustum.Top; Bottom = Frustum.Bottom; Left = Frustum.Left; Right = Frustum.Right; Front = Frustum.Near; Back = Frustum.Far; }

        /// <summary>
        /// Full containment and partial intersection both give true; only Disjoint maps to false. A
        /// sphere straddling a side plane therefore counts as inside.
        /// </summary>
        [Metadata("flt.library.base.frustum.spherecontains", "FrustumSphere", "Containment", Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static bool Intersects([Name("Frustum")] BoundingFrustum b, [Name("Sphere")] BoundingSphere s)
        { return b.Contains(ref s) != ContainmentType.Disjoint; }

        /// <summary>
        /// A point lying exactly on a plane is not Disjoint, so it also returns true.
        /// </summary>
        [Metadata("flt.library.base.frustum.containspoint", "FrustumPoint", "Containment", Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static bool Intersects([Name("Frustum")] BoundingFrustum b, [Name("Point")] Vector3 p)
        { return b.Contains(ref p) != ContainmentType.Disjoint; }

        /// <summary>
        /// As with the sphere test, a box that only partly overlaps the frustum returns true.
        /// </summary>
        [Metadata("flt.library.base.frustum.containsbox", "FrustumBox", "Containment", Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static bool Intersects([Name("Frustum")] BoundingFrustum b, [Name("Box")] BoundingBox box)
        { return b.Contains(ref box) != ContainmentType.Disjoint; }

        /// <summary>
        /// Packs the width and height of the frustum's cross-section at the given depth into X and
        /// Y, as SharpDX computes them from the frustum.
        /// </summary>
        [Metadata("flt.library.base.frustum.sizefromdepth", "SizeFromDepth", "Frustum", Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static Vector2 SizeFromDepth(BoundingFrustum input, float Depth)
        { return new Vector2(input.GetWidthAtDepth(Depth), input.GetHeightAtDepth(Depth)); }

        /// <summary>
        /// Returns the distance that SharpDX computes for moving the camera along its look
        /// direction so the box fits the view. ZoomToExtentsVector returns the same shift as a
        /// vector.
        /// </summary>
        [Metadata("flt.library.base.frustum.zoomtoextents", "ZoomToExtents", "Frustum", SubCategory = "Distance", Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static float ZoomToExtents(BoundingFrustum input, BoundingBox boundingBox)
        { return input.GetZoomToExtentsShiftDistance(ref boundingBox); }

        [Metadata("flt.library.base.frustum.zoomtoextentsvector", "ZoomToExtents", "Frustum", SubCategory = "Vector", Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static Vector3 ZoomToExtentsVector(BoundingFrustum frustum, BoundingBox boundingbox)
        { return frustum.GetZoomToExtentsShiftVector(ref boundingbox); }
    }
}
