/*
 * Exposes range-mapping and clamping helpers as library nodes. The four Map nodes share one
 * signature whose defaults set both ranges to 0..1, so with only input wired, both ranges are 0 to
 * 1. Each Map node forwards to its own ValueMap routine, and the four differ only in attribute ids
 * and the routine called. Saturate and Clamp use SharpDX MathUtil.Clamp. The two viewport nodes
 * hand their arguments to ValueMap by reference.
 */
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Core.Maths;
using SharpDX;
namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("ValueMap")]
    [ComVisible(false)]
    public static class ValueMaps
    {
        /// <summary>
        /// The Reduce, SelfDelegate and ClosedDelegate ids each extend this node's Metadata id with
        /// a suffix (.reduce, .selfdelegate, .closeddelegate). The Clamp, Wrap and Mirror nodes
        /// below follow the same pattern.
        /// </summary>
        [Metadata("flt.library.base.valuemap.maplinear", "Map", "Value", SubCategory = "Linear", Author = "Seldavik", Help = "Maps values from one range to anothe, continues to interpolate if required")]
        [Reduce("flt.library.base.valuemap.maplinear.reduce", MainParameterOrder.Head)]
        [SelfDelegate("flt.library.base.valuemap.maplinear.selfdelegate")]
        [ClosedDelegate("flt.library.base.valuemap.maplinear.closeddelegate")]
        [Slicewise(false)]
        [Operator(false)]
        public static float MapLinear(float input, float inputMinimum = 0, float inputMaximum = 1, float outputMinimum = 0, float outputMaximum = 1)
        { return ValueMap.MapFloat(input, inputMinimum, inputMaximum, outputMinimum, outputMaximum); }

        [Metadata("flt.library.base.valuemap.mapclamp", "Map", "Value", SubCategory = "Clamp", Author = "Seldavik", Help = "Maps values from one range to anothe, clamping result if over bounds")]
        [Reduce("flt.library.base.valuemap.mapclamp.reduce", MainParameterOrder.Head)]
        [SelfDelegate("flt.library.base.valuemap.mapclamp.selfdelegate")]
        [ClosedDelegate("flt.library.base.valuemap.mapclamp.closeddelegate")]
        [Slicewise(false)]
        [Operator(false)]
        public static float MapClamp(float input, float inputMinimum = 0, float inputMaximum = 1, float outputMinimum = 0, float outputMaximum = 1)
        { return ValueMap.MapClamp(input, inputMinimum, inputMaximum, outputMinimum, outputMaximum); }

        /// <summary>
        /// All wrap and mirror behaviour lives in ValueMap.MapWrap and ValueMap.MapMirror. These
        /// wrappers add only the default ranges and the attribute ids.
        /// </summary>
        [Metadata("flt.library.base.valuemap.mapwrap", "Map", "Value", SubCategory = "Wrap", Author = "Seldavik", Help = "Maps values from one range to another, wrapping results like sampler")]
        [Reduce("flt.library.base.valuemap.mapwrap.reduce", MainParameterOrder.Head)]
        [SelfDelegate("flt.library.base.valuemap.mapwrap.selfdelegate")]
        [ClosedDelegate("flt.library.base.valuemap.mapwrap.closeddelegate")]
        [Slicewise(false)]
        [Operator(false)]
        public static float MapWrap(float input, float inputMinimum = 0, float inputMaximum = 1, float outputMinimum = 0, float outputMaximum = 1)
        { return ValueMap.MapWrap(input, inputMinimum, inputMaximum, outputMinimum, outputMaximum); }

        [Metadata("flt.library.base.valuemap.mapmirror", "Map", "Value", SubCategory = "Mirror", Author = "Seldavik", Help = "Maps values from one range to another, wrapping results in mirror fashion like sampler")]
        [Reduce("flt.library.base.valuemap.mapmirror.reduce", MainParameterOrder.Head)]
        [SelfDelegate("flt.library.base.valuemap.mapmirror.selfdelegate")]
        [ClosedDelegate("flt.library.base.valuemap.mapmirror.closeddelegate")]
        [Slicewise(false)]
        [Operator(false)]
        public static float MapMirror(float input, float inputMinimum = 0, float inputMaximum = 1, float outputMinimum = 0, float outputMaximum = 1)
        { return ValueMap.MapMirror(input, inputMinimum, inputMaximum, outputMinimum, outputMaximum); }

        /// <summary>
        /// Clamps to 0..1: 1.5 becomes 1, -0.2 becomes 0, and 0.3 is unchanged.
        /// </summary>
        [Metadata("flt.library.base.valuemap.saturate", "Saturate", "Value", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static float Saturate(float input)
        { return MathUtil.Clamp(input, 0f, 1f); }

        /// <summary>
        /// Shares the display name Saturate with the node above but has its own Metadata id. min
        /// and max have no defaults, so both must be supplied. Clamp(5, 0, 2) gives 2.
        /// </summary>
        [Metadata("flt.library.base.clamp.saturate", "Saturate", "Value", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static float Clamp(float input, float min, float max)
        { return MathUtil.Clamp(input, min, max); }

        /// <summary>
        /// position and viewport are by-value copies, so passing them by ref lets ValueMap read
        /// them without another copy and cannot alter the caller's values.
        /// </summary>
        [Metadata("flt.library.base.valuemap.screentoviewport", "ScreentoViewport", "Value", SubCategory = "", Author = "Seldavik", Help = "Maps screen space value to viewport value")]
        [Slicewise(false)]
        [Operator(false)]
        public static Vector2 MapScreenToViewport(Vector2 position, RectangleF viewport)
        { return ValueMap.ScreenToViewport(ref position, ref viewport); }

        /// <summary>
        /// pixelSize defaults to 100. direction, viewProjection and viewport are the method's own
        /// copies, passed by ref to ValueMap.ScaleToViewport, which computes the returned scale.
        /// </summary>
        [Metadata("flt.library.base.valuemap.viewportscale", "ViewportScale", "Value", SubCategory = "", Author = "Seldavik", Help = "Rescales a vector to a viewport scale")]
        [Slicewise(false)]
        [Operator(false)]
        public static float ViewportScale(Vector3 direction, Matrix viewProjection, RectangleF viewport, float pixelSize = 100f)
        { return ValueMap.ScaleToViewport(ref direction, ref viewProjection, ref viewport, pixelSize); }
    }
}
