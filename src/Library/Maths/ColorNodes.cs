/*
 * Exposes SharpDX Color4 operations as static library functions: blending two colors, building and
 * splitting colors by RGB, HSL or HSV components, and editing alpha, brightness, contrast or
 * saturation. Every function is a pure value transform. Color4 is a struct, so the changes
 * SetAlpha and ScaleAlpha make to their input land on a local copy and leave the caller's color
 * untouched. HSL and HSV conversion is delegated to ColorSpaces, with alpha carried alongside it
 * unchanged.
 */
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using System.Drawing;
using SharpDX;

namespace SeldaVik.Library.Maths
{
    /// <summary>
    /// Lerp passes amount to Color4.Lerp without clamping, so 0 returns start, 1 returns end, and
    /// values outside that range extrapolate past either color.
    /// </summary>
    [FunctionLibrary("ColorNodes")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class ColorFunctors
    {
        // COLOR
        [Metadata("flt.library.maths.color.lerp", "Lerp", "Color", Author = "Seldavik", Help = "Interpolates between two colors")]
        [SelfDelegate("flt.library.maths.color.lerp.selfdelegate")]
        [Reduce("flt.library.maths.color.lerp.reduce", MainParameterOrder.Tail)]
        [Slicewise(false)]
        [Operator(false)]
        public static SharpDX.Color4 Lerp(SharpDX.Color4 start, SharpDX.Color4 end, float amount)
        { return SharpDX.Color4.Lerp(start, end, amount); }
                    
        /// <summary>
        /// Color4.SmoothStep clamps amount to [0, 1] and reshapes it as amount² × (3 − 2 × amount)
        /// before blending linearly. For example, 0.25 becomes 0.15625, so the result stays nearer
        /// start than Lerp's would, while 0.5 still lands midway.
        /// </summary>
        [Metadata("flt.library.maths.color.smoothstep", "SmoothStep", "Color", Author = "Seldavik", Help = "Smooth step between two colors")]
        [SelfDelegate("flt.library.maths.color.smoothstep.selfdelegate")]
        [Reduce("flt.library.maths.color.smoothstep.reduce", MainParameterOrder.Tail)]
        [Slicewise(false)]
        [Operator(false)]
        public static SharpDX.Color4 SmoothStep(SharpDX.Color4 start, SharpDX.Color4 end, float amount)
        { return SharpDX.Color4.SmoothStep(start, end, amount); }

        /// <summary>
        /// Luminance and alpha carry a Default(1.0f) attribute, but hue and saturation have none.
        /// The conversion itself is done by ColorSpaces.HSLToRGB, which also receives the alpha.
        /// </summary>
        [Metadata("flt.library.maths.color.hsljoin", "HSL", "Color", SubCategory = "Join", Author = "Seldavik", Help = "Joins HSL components to build a color")]
        [Slicewise(false)]
        [Operator(false)]
        public static SharpDX.Color4 HSLJoin(float hue, float saturation, [Default(1.0f)]float luminance, [Default(1.0f)]float alpha)
        { return ColorSpaces.HSLToRGB(hue, saturation, luminance, alpha); }

        /// <summary>
        /// Alpha is copied straight from the input, and only red, green and blue go to RGBToHSL, so
        /// alpha never affects the hue, saturation or luminance outputs.
        /// </summary>
        [Metadata("flt.library.maths.color.hslsplit", "HSL", "Color", SubCategory = "Split", Author = "Seldavik", Help = "Joins HSL components to build a color")]
        [Slicewise(false)]
        [Operator(false)]
        public static void HSLSSplit(SharpDX.Color4 input, out float hue, out float saturation, out float luminance, out float alpha)
        { alpha = input.Alpha; ColorSpaces.RGBToHSL(input.Red, input.Green, input.Blue, out hue, out saturation, out luminance); }

        /// <summary>
        /// The HSV counterpart of HSLJoin: brightness and alpha default to 1.0f through the
        /// attribute, and ColorSpaces.HSVToRGB does the conversion.
        /// </summary>
        [Metadata("flt.library.maths.color.hsvjoin", "HSV", "Color", SubCategory = "Join", Author = "Seldavik", Help = "Joins HSL components to build a color")]
        [Slicewise(false)]
        [Operator(false)]
        public static SharpDX.Color4 HSVJoin(float hue, float saturation, [Default(1.0f)]float brightness, [Default(1.0f)]float alpha)
        { return ColorSpaces.HSVToRGB(hue, saturation, brightness, alpha); }

        /// <summary>
        /// As with the HSL split, alpha bypasses the conversion and RGBToHSV sees only the three
        /// color channels.
        /// </summary>
        [Metadata("flt.library.maths.color.hsvsplit", "HSV", "Color", SubCategory="Split", Author = "Seldavik", Help = "Joins HSL components to build a color")]
        [Slicewise(false)]
        [Operator(false)]
        public static void HSVSSplit(SharpDX.Color4 input, out float hue, out float saturation, out float brightness, out float alpha)
        { alpha = input.Alpha; ColorSpaces.RGBToHSV(input.Red, input.Green, input.Blue, out hue, out saturation, out brightness); }
        
        /// <summary>
        /// The defaults here are C# optional parameters rather than Default attributes, so a call
        /// that omits every component yields opaque white (1, 1, 1, 1).
        /// </summary>
        [Metadata("flt.library.maths.color.rgbjoin", "RGB", "Color", SubCategory = "Join", Author = "Seldavik", Help = "Joins RGBA components to build a color")]
        [Slicewise(false)]
        [Operator(false)]
        public static SharpDX.Color4 RGBJoin(float red = 1, float green = 1, float blue = 1, float alpha = 1)
        { return new Color4(red, green, blue, alpha); }

        /// <summary>
        /// Copies the four channels out unchanged, with no conversion or clamping. Its Default
        /// attribute lists four 1.0f values for the input color.
        /// </summary>
        [Metadata("flt.library.maths.color.rgbsplit", "RGB", "Color", SubCategory = "Split", Author = "Seldavik", Help = "Splits RGBA components of a color")]
        [Slicewise(false)]
        [Operator(false)]
        public static void RGBSplit([Default(1.0f, 1.0f, 1.0f, 1.0f)] Color4 input, out float red, out float green, out float blue, out float alpha)
        { red = input.Red; green = input.Green; blue = input.Blue; alpha = input.Alpha; }

        /// <summary>
        /// Replaces alpha outright and keeps red, green and blue. For example, SetAlpha((0.2, 0.4,
        /// 0.6, 0.9), 0.5) gives (0.2, 0.4, 0.6, 0.5).
        /// </summary>
        [Metadata("flt.library.maths.color.setalpha", "SetAlpha", "Color", Author = "Seldavik", Help = "S")]
        [Slicewise(false)]
        [Operator(false)]
        [SelfDelegate("flt.library.maths.color.setalpha.selfdelegate")]
        [Reduce("flt.library.maths.color.setalpha.reduce", MainParameterOrder.Tail)]
        public static SharpDX.Color4 SetAlpha(SharpDX.Color4 input, float alpha)
        { input.Alpha = alpha; return input; }

        /// <summary>
        /// Multiplies the existing alpha rather than replacing it: an alpha of 0.8 scaled by 0.5
        /// becomes 0.4. A factor of 0 makes the color fully transparent.
        /// </summary>
        [Metadata("flt.library.maths.color.scalealpha", "ScaleAlpha", "Color", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static SharpDX.Color4 ScaleAlpha(SharpDX.Color4 input, float alpha)
        { input.Alpha *= alpha; return input; }

        /// <summary>
        /// Scales only red, green and blue, with alpha kept as is. There is no clamping, so red
        /// 0.75 with scale 2 becomes 1.5.
        /// </summary>
        [Metadata("flt.library.maths.color.scalebrightness", "ScaleBrightness", "Color", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static SharpDX.Color4 ScaleBrightness(SharpDX.Color4 input, float scale)
        { return new Color4(input.Red * scale, input.Green * scale, input.Blue * scale, input.Alpha); }

        /// <summary>
        /// SharpDX maps each color channel c to 0.5 + contrast × (c − 0.5) and keeps alpha.
        /// Contrast 1 returns the input, 0 gives mid grey, and 2 pushes 0.75 to 1.0.
        /// </summary>
        [Metadata("flt.library.maths.color.adjustcontrast", "AdjustContrast", "Color", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static SharpDX.Color4 AdjustContrast(SharpDX.Color4 input, float constrast)
        { return Color4.AdjustContrast(input, constrast); }

        /// <summary>
        /// SharpDX computes a luminance-weighted grey from red, green and blue, then moves each
        /// channel from that grey by the factor. Saturation 0 yields the grey, 1 the unchanged
        /// input, and values above 1 exaggerate color.
        /// </summary>
        [Metadata("flt.library.maths.color.adjustsaturation", "AdjustSaturation", "Color", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static SharpDX.Color4 AdjustSaturation(SharpDX.Color4 input, float saturation)
        { return Color4.AdjustSaturation(input, saturation); }
    }
}
