/*
 * Cuts a 2d polyline after a distance measured in segments. The whole part of amount decides how
 * many source points are copied, and the fractional part places one last point inside the
 * following segment. One overload returns the points; the other returns the same walk as from/to
 * segment pairs.
 */
using System;
using System.Linq;

using SeldaVik.Core.Collections;

using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

using SharpDX;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("LinePath")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class LinePathFunctions
    {
        [Metadata("flt.library.base.linepath", "LinePath", "2d", Author = "Seldavik", Help = "PI")]
        [Operator(false)]
        public static void LinePath(Spread<Vector2> path, float amount, ref Spread<Vector2> output)
        {
            // A negative amount is treated as 0, which gives path[0] plus a point interpolated at
            // 0 on the first segment, which is path[0] again.
            amount = Math.Max(0, amount);
            int icnt = (int)Math.Floor(amount);
            // Example: amount 2.5 gives icnt 2 and four outputs, namely path[0..2] followed by the
            // midpoint of path[2] and path[3]. Path must hold at least icnt + 2 points, because
            // path[icnt + 1] is read.
            output.SliceCount = icnt + 2;

            for (int i = 0; i <= icnt; i++)
                output[i] = path[i];

            output[icnt + 1] = Vector2.Lerp(path[icnt], path[icnt + 1], amount - icnt);
        }

        [Metadata("flt.library.base.linepathsegment", "LinePath", "2d", SubCategory = "Segment", Author = "Seldavik", Help = "PI")]
        [Operator(false)]
        public static void LinePath(Spread<Vector2> path, float amount, ref Spread<Vector2> from, ref Spread<Vector2> to)
        {
            amount = Math.Max(0, amount);
            int icnt = (int)Math.Floor(amount);

            // Example: amount 1.5 gives from = [p0, p1] and to = [p1, midpoint of p1 and p2].
            // Every segment but the last is a full source segment.
            from.SliceCount = icnt + 1;
            to.SliceCount = icnt + 1;

            for (int i = 0; i < icnt; i++)
            {
                from[i] = path[i];
                to[i] = path[i + 1];
            }

            from[icnt] = path[icnt];
            to[icnt] = Vector2.Lerp(path[icnt], path[icnt + 1], amount - icnt);
        }
    }
}
