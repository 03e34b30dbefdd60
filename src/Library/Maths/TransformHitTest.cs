/*
 * Hit tests that check whether a 2D point lies inside a unit shape centred on the origin once that
 * shape is placed by a transform matrix. Each test inverts the transform, maps the point back into
 * the shape's local space and compares it there against a half-extent of 0.5.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("Transforms.HitTests")]
    [ComVisible(false)]
    public static class TransformHitTest
    {
        [Metadata("flt.library.maths.transforms.hittest.square", "HitTest", "Transform", SubCategory = "Square", Author = "Seldavik", Help = "")]
        [Slicewise(false), Operator(false)]
        [ClosedDelegate("flt.library.maths.transforms.hittest.square.closed")]
        public static bool HitSquare(SharpDX.Matrix transformIn, SharpDX.Vector2 point)
        {
            var m = SharpDX.Matrix.Invert(transformIn);
            var p = SharpDX.Vector2.TransformCoordinate(point, m);
            // Bounds are inclusive, so edge points count as hits; e.g. a uniform scale of 2 maps
            // the point (1,0) back to (0.5,0), a hit.
            return p.X >= -0.5f && p.X <= 0.5f && p.Y >= -0.5f && p.Y <= 0.5f;
        }

        [Metadata("flt.library.maths.transforms.hittest.circle", "HitTest", "Transform", SubCategory = "Circle", Author = "Seldavik", Help = "")]
        [Slicewise(false), Operator(false)]
        [ClosedDelegate("flt.library.maths.transforms.hittest.circle.closed")]
        public static bool HitCircle(SharpDX.Matrix transformIn, SharpDX.Vector2 point)
        {
            var m = SharpDX.Matrix.Invert(transformIn);
            var p = SharpDX.Vector2.TransformCoordinate(point, m);
            return SharpDX.Vector2.Distance(SharpDX.Vector2.Zero, p) <= 0.5f;
        }

    }
}
