/*
 * Wraps Direct2D built-in effects in typed classes. Each class passes its effect's identifier to
 * the Effect base constructor and exposes the effect's properties as accessors that read and write
 * by property index. The index is the property's position in that effect's Direct2D property list,
 * so Scale's accessors use 0, 1, 3, 4 and 2 in declaration order. Each accessor's value type must
 * match what the effect stores at that index. Premultiply and UnPremultiply expose no properties.
 */
using System.Runtime.InteropServices;
using SharpDX.Direct2D1.Effects;

namespace SharpDX.Direct2D1.Effects
{
    [ComVisible(false)]
    public class Premultiply : Effect
    {
        /// <summary>
        /// Creates the effect on the given device context; it converts straight alpha to
        /// premultiplied alpha and has no settable properties.
        /// </summary>
        public Premultiply(DeviceContext context)
            : base(context, Effect.Premultiply)
        {
        }
    }

    [ComVisible(false)]
    public class Scale : Effect
    {
        public Scale(DeviceContext context)
            : base(context, Effect.Scale)
        {
        }

        /// <summary>
        /// Index 0 holds the x and y scale factors.
        /// </summary>
        public SharpDX.Mathematics.Interop.RawVector2 ScaleAmount
        {
            get { return GetVector2Value(0); }
            set { SetValue(0, value); }
        }

        /// <summary>
        /// Index 1 is the point the scaling is centered on.
        /// </summary>
        public SharpDX.Mathematics.Interop.RawVector2 CenterPoint
        {
            get { return GetVector2Value(1); }
            set { SetValue(1, value); }
        }

        /// <summary>
        /// Index 3, not 2: border mode comes after interpolation mode in the effect's list.
        /// </summary>
        public BorderMode BorderMode
        {
            get { return this.GetEnumValue<BorderMode>(3); }
            set { this.SetEnumValue<BorderMode>(3, value); }
        }

        /// <summary>
        /// Index 4 is the last entry in this effect's list.
        /// </summary>
        public float Sharpness
        {
            get { return GetFloatValue(4); }
            set { SetValue(4, value); }
        }

        public InterpolationMode InterpolationMode
        {
            get { return this.GetEnumValue<InterpolationMode>(2); }
            set { this.SetEnumValue<InterpolationMode>(2, value); }
        }
    }
	
    [ComVisible(false)]
    public class Shadow : Effect
    {
        public Shadow(DeviceContext context)
            : base(context, Effect.Shadow)
        {
        }

        /// <summary>
        /// Index 0 is the standard deviation of the blur that forms the shadow.
        /// </summary>
        public float BlurStandardDeviation
        {
            get { return GetFloatValue(0); }
            set { SetValue(0, value); }
        }

        public SharpDX.Mathematics.Interop.RawColor4 Color
        {
            get { return GetColor4Value(1); }
            set { SetValue(1, value); }
        }

        /// <summary>
        /// Index 2 trades shadow quality against speed.
        /// </summary>
        public ShadowOptimization Optimization
        {
            get { return this.GetEnumValue<ShadowOptimization>(2); }
            set { this.SetEnumValue<ShadowOptimization>(2, value); }
        }
    }

    [ComVisible(false)]
    public class Tile : Effect
    {
        public Tile(DeviceContext context)
            : base(context, Effect.Tile)
        {
        }

        /// <summary>
        /// Index 0 is the source region to repeat, packed as four floats: left, top, right, bottom.
        /// </summary>
        public SharpDX.Mathematics.Interop.RawVector4 Rectangle
        {
            get { return GetVector4Value(0); }
            set { SetValue(0, value); }
        }
    }

    [ComVisible(false)]
    public class Transform3D : Effect
    {
        public Transform3D(DeviceContext context)
            : base(context, Effect.Transform3D)
        {
        }

        public InterpolationMode InterpolationMode
        {
            get { return this.GetEnumValue<InterpolationMode>(0); }
            set { this.SetEnumValue<InterpolationMode>(0, value); }
        }

        public BorderMode BorderMode
        {
            get { return this.GetEnumValue<BorderMode>(1); }
            set { this.SetEnumValue<BorderMode>(1, value); }
        }

        /// <summary>
        /// Index 2 is a full 4 by 4 matrix applied to the image; it follows the interpolation (0)
        /// and border (1) settings.
        /// </summary>
        public SharpDX.Mathematics.Interop.RawMatrix TransformMatrix
        {
            get { return GetMatrixValue(2); }
            set { SetValue(2, value); }
        }
    }

    [ComVisible(false)]
    public class UnPremultiply : Effect
    {
        /// <summary>
        /// Reverses premultiplication; like Premultiply, it has no properties.
        /// </summary>
        public UnPremultiply(DeviceContext context)
            : base(context, Effect.UnPremultiply)
        {
        }
    }


    [ComVisible(false)]
    public class YCbCr : Effect
    {
        public YCbCr(DeviceContext context)
            : base(context, Effect.YCbCr)
        {
        }

        /// <summary>
        /// Index 0 says how the chroma planes are subsampled relative to luma.
        /// </summary>
        public YcbcrChromaSubSampling ChromaSubSampling
        {
            get { return this.GetEnumValue<YcbcrChromaSubSampling>(0); }
            set { this.SetEnumValue<YcbcrChromaSubSampling>(0, value); }
        }

        /// <summary>
        /// Index 1 is a 3 by 2 affine transform applied to the output.
        /// </summary>
        public SharpDX.Mathematics.Interop.RawMatrix3x2 Transform
        {
            get { return GetMatrix3x2Value(1); }
            set { SetValue(1, value); }
        }

        public YcbcrInterpolationMode InterpolationMode
        {
            get { return this.GetEnumValue<YcbcrInterpolationMode>(2); }
            set { this.SetEnumValue<YcbcrInterpolationMode>(2, value); }
        }
    }
}
