/*
 * Exposes triangle helpers as library nodes: one packs three Vector3 corners into a Triangle3, one
 * unpacks a Triangle3 into its corners in the same p1, p2, p3 order, and one tests a triangle
 * against an axis-aligned BoundingBox.
 */
using System.Runtime.InteropServices;
using SharpDX;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("Triangles")]
    [ComVisible(false)]
    public static class Triangles
    {
        [Metadata("flt.library.maths.triangle.join", "Join", "Triangle", SubCategory = "", Author = "Seldavik", Help = "Make a triangle")]
        [Slicewise(false)]
        [Operator(false)]
        public static void InstersectsRectangle(Vector3 p1, Vector3 p2, Vector3 p3, out SeldaVik.Core.Maths.Triangle3 output)
        { output.p1 = p1; output.p2 = p2; output.p3 = p3; }

        [Metadata("flt.library.maths.triangle.split", "Split", "Triangle", SubCategory = "", Author = "Seldavik", Help = "Make a triangle")]
        [Slicewise(false)]
        [Operator(false)]
        public static void SplitTriangle(Triangle3 input, out Vector3 p1, out Vector3 p2, out Vector3 p3)
        { p1 = input.p1; p2 = input.p2; p3 = input.p3; }

        /// <summary>
        /// Delegates to Triangle3.Intersects. box is a by-value copy, so passing it by ref cannot
        /// change the caller's box.
        /// </summary>
        [Metadata("flt.library.maths.triangle.intersectsbox", "IntersectsBox", "Triangle", Author = "Seldavik")]
        [Operator(false)]
        public static bool IntersectsBox(Triangle3 tri, BoundingBox box)
        { return tri.Intersects(ref box); }
    }
}
