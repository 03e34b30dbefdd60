/*
 * Wraps GPU effect units as chainable layer nodes. Each class builds one effect unit for the given
 * Direct3D 11 device in its constructor. Its operator method copies the arguments onto that unit's
 * properties and returns a delegate bound to the instance. When a layer context invokes that
 * delegate, the parent delegates are applied to the same context first, and then this unit's
 * effect is registered if it is enabled, so a chain registers effects parent-first. Each instance
 * holds one effect and one pair of state fields, so the delegate reflects the latest operator call
 * rather than the call that returned it. EffectMaskProperties builds the mask settings the other
 * operators accept.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;


namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class ColorizeAlphaUnit : IDisposable
    {
        /// <summary>
        /// Created once per instance and reused. Every Apply call overwrites its EffectProperties,
        /// and this same object is what Call registers with the context.
        /// </summary>
        private ColorizeAlphaEffectUnit effect;

        public ColorizeAlphaUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            // The device is checked before the effect unit is built, so the effect field is set
            // once the constructor returns.
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            effect = new ColorizeAlphaEffectUnit(graphicsDevice);
        }

        /// <summary>
        /// Apply writes these two fields and Call reads them. They carry the latest operator
        /// arguments to whenever the context runs the returned delegate.
        /// </summary>
        Spread<EffectLayerDelegate> parentEffects;
        bool enabled;

        [Metadata("flt.library.graphics.direct3d11.compositing.colorizealphaunit", "ColorizeAlpha", "Direct3D11", SubCategory = "EffectUnit",
          Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Apply(Spread<EffectLayerDelegate> parentEffects,
            [Default(true)] bool enabled,
            [Default(1.0f)] SharpDX.Color4 color,
            bool presetToGray,
            bool setLuminanceAsAlpha,
            EffectUnitMaskProperties maskProperties)
        {
            this.enabled = enabled;
            this.parentEffects = parentEffects;

            effect.EffectProperties.Color = color;
            effect.EffectProperties.PreGray = presetToGray;
            effect.EffectProperties.SetLuminanceAsAlpha = setLuminanceAsAlpha;
            // A null mask falls back to EffectUnitMaskProperties.Default, so the effect always
            // receives a mask object. For example, an operator with no mask input runs with the
            // default mask settings.
            effect.EffectProperties.MaskProperties = maskProperties == null ? EffectUnitMaskProperties.Default : maskProperties;

            // Returns a delegate to Call on this instance instead of registering now. Nothing
            // reaches the context until a consumer invokes it.
            return Call;
        }

        public void Call(IEffectLayerContext context)
        {
            // Parents are applied before this effect is registered, so upstream units reach the
            // context first. A null spread means this unit starts the chain.
            if (parentEffects != null)
                parentEffects.ApplyAll(context);

            // When disabled, the parents are still applied. Switching a unit off removes only its
            // own effect and keeps the upstream chain.
            if (enabled)
                context.Register(effect);
        }

        public void Dispose()
        {
            // Releases the effect unit that Call registers with the context.
            effect.Dispose();
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class ColorMatrixUnit : IDisposable
    {
        /// <summary>
        /// Same pattern as ColorizeAlphaUnit, with a color matrix effect as the registered unit.
        /// </summary>
        private ColorMatrixEffectUnit effect;

        public ColorMatrixUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            effect = new ColorMatrixEffectUnit(graphicsDevice);
        }

        Spread<EffectLayerDelegate> parentEffects;
        bool enabled;

        [Metadata("flt.library.graphics.direct3d11.compositing.colormatrixunit", "ColorMatrix", "Direct3D11", SubCategory = "EffectUnit",
          Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Apply(Spread<EffectLayerDelegate> parentEffects,
            [Default(true)] bool enabled,
            Matrix colorMatrix,
            EffectUnitMaskProperties maskProperties)
        {
            this.enabled = enabled;
            this.parentEffects = parentEffects;

            // The matrix is stored on the effect as given, with no checks or adjustment here.
            effect.EffectProperties.ColorMatrix = colorMatrix;
            effect.EffectProperties.MaskProperties = maskProperties == null ? EffectUnitMaskProperties.Default : maskProperties;

            return Call;
        }

        /// <summary>
        /// Runs the parents against the context, then registers the matrix effect if enabled, using
        /// the state from the last Apply.
        /// </summary>
        public void Call(IEffectLayerContext context)
        {
            if (parentEffects != null)
                parentEffects.ApplyAll(context);

            if (enabled)
                context.Register(effect);
        }

        public void Dispose()
        {
            effect.Dispose();
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class DiscBlur : IDisposable
    {
        Spread<EffectLayerDelegate> parentEffects;
        /// <summary>
        /// Built once in the constructor and reconfigured by each operator call.
        /// </summary>
        private DiscBlurEffectUnit effect;
        bool enabled;

        public DiscBlur(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            effect = new DiscBlurEffectUnit(graphicsDevice);
        }

        /// <summary>
        /// This operator sets only the disc blur's BlurSize from blurWidth. With the default 0
        /// width and null mask a caller can omit both, and the mask then falls back to the default.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.compositing.discblurunit", "DiscBlur", "Direct3D11", SubCategory = "EffectUnit",
          Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Pixelize(
                    Spread<EffectLayerDelegate> parentEffects,
                    [Default(true)] bool enabled,
                    float blurWidth = 0.0f,
                    EffectUnitMaskProperties maskProperties = null)
        {

            this.enabled = enabled;
            this.parentEffects = parentEffects;

            effect.EffectProperties.BlurSize = blurWidth;
            effect.EffectProperties.MaskProperties = maskProperties == null ? EffectUnitMaskProperties.Default : maskProperties;

            return Call;
        }

        /// <summary>
        /// Same parent-first order as the other units, so the blur is registered after every
        /// upstream effect.
        /// </summary>
        public void Call(IEffectLayerContext context)
        {
            if (parentEffects != null)
                parentEffects.ApplyAll(context);

            if (enabled)
                context.Register(effect);
        }

        public void Dispose()
        {
            effect.Dispose();
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class DisplaceTextureUnit : IDisposable
    {
        /// <summary>
        /// The displacement unit whose properties Apply fills and which Call registers.
        /// </summary>
        private DisplacementMapEffectUnit effect;

        public DisplaceTextureUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            effect = new DisplacementMapEffectUnit(graphicsDevice);
        }

        Spread<EffectLayerDelegate> parentEffects;
        bool enabled;

        [Metadata("flt.library.graphics.direct3d11.compositing.displacetextureunit", "DisplaceTexture", "Direct3D11", SubCategory = "EffectUnit",
          Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Apply(Spread<EffectLayerDelegate> parentEffects,
            [Default(true)] bool enabled,
            SeldaVik.Graphics.Direct3D11.Texture2dReadView displacementMap,
            SamplerState TextureSampler,
            [Default(1.0f)] float amount,
            bool blend,
            EffectUnitMaskProperties maskProperties)
        {
            this.enabled = enabled;
            this.parentEffects = parentEffects;

            // The texture, sampler and strength are stored as given, with no null check here. The
            // amount defaults to 1 on the operator.
            effect.EffectProperties.Blend = blend;
            effect.EffectProperties.TextureSampler = TextureSampler;
            effect.EffectProperties.DisplacementTexture = displacementMap;
            effect.EffectProperties.Strength = amount;
            effect.EffectProperties.MaskProperties = maskProperties == null ? EffectUnitMaskProperties.Default : maskProperties;

            return Call;
        }

        /// <summary>
        /// Applies the parents, then registers the displacement effect if enabled.
        /// </summary>
        public void Call(IEffectLayerContext context)
        {
            if (parentEffects != null)
                parentEffects.ApplyAll(context);

            if (enabled)
                context.Register(effect);
        }

        public void Dispose()
        {
            effect.Dispose();
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class EffectMaskProperties
    {
        /// <summary>
        /// A single instance reused across calls. Each BlendUnitProperties call mutates and returns
        /// this same object, so a consumer holding an earlier result sees the newest values.
        /// </summary>
        private EffectUnitMaskProperties props = new EffectUnitMaskProperties();

        [Metadata("flt.library.graphics.direct3d11.compositing.maskproperties", "MaskProperties", "Direct3D11", SubCategory = "EffectUnits",
          Author = "daldetro", Help = "")]
        [Operator(false)]
        public EffectUnitMaskProperties BlendUnitProperties(
            SeldaVik.Graphics.Direct3D11.Texture2dReadView localMaskTexture,
            bool enabled = false,
            bool invert = false,
            EffectUnitMaskProperties.MaskSelectionMode maskMode = EffectUnitMaskProperties.MaskSelectionMode.Global)
        {
            // enabled defaults to false and the mode to Global. A caller that only supplies a
            // texture therefore stores it with UseMask left false.
            props.UseMask = enabled;
            props.LocalMask = localMaskTexture;
            props.InvertMask = invert;
            props.MaskMode = maskMode;
            return props;
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class FastPixelizerOrBlurUnit : IDisposable
    {
        Spread<EffectLayerDelegate> parentEffects;
        /// <summary>
        /// One effect serves both the FastPixelize and FastBlur operators, and its Blur flag
        /// selects the mode.
        /// </summary>
        private FastPixelizeOrBlurEffectUnit effect;
        bool enabled;

        public FastPixelizerOrBlurUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            effect = new FastPixelizeOrBlurEffectUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.fastpixelizeunit", "FastPixelize", "Direct3D11", SubCategory = "EffectUnit",
          Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Pixelize(
                    Spread<EffectLayerDelegate> parentEffects,
                    [Default(true)] bool enabled,
                    float amount = 0.0f,
                    float dryWet = 1.0f,
                    EffectUnitMaskProperties maskProperties = null)
        {

            this.enabled = enabled;
            this.parentEffects = parentEffects;

            // False selects pixelation on the shared effect, and the Blur operator sets it true.
            // If both operators are called on one instance, the later call decides the mode for
            // every delegate it has returned.
            effect.EffectProperties.Blur = false;
            effect.EffectProperties.Amount = amount;
            effect.EffectProperties.DryWet = dryWet;
            effect.EffectProperties.MaskProperties = maskProperties == null ? EffectUnitMaskProperties.Default : maskProperties;

            return Apply;
        }


        [Metadata("flt.library.graphics.direct3d11.compositing.fastblurunit", "FastBlur", "Direct3D11", SubCategory = "EffectUnit",
          Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Blur(
                Spread<EffectLayerDelegate> parentEffects,
                [Default(true)] bool enabled,
                float amount = 0.0f,
                float dryWet = 1.0f,
                EffectUnitMaskProperties maskProperties = null)
        {

            this.enabled = enabled;
            this.parentEffects = parentEffects;

            // True selects blurring. Amount, DryWet and the mask are set the same way as in
            // Pixelize.
            effect.EffectProperties.Blur = true;
            effect.EffectProperties.Amount = amount;
            effect.EffectProperties.DryWet = dryWet;
            effect.EffectProperties.MaskProperties = maskProperties == null ? EffectUnitMaskProperties.Default : maskProperties;

            return Apply;
        }

        /// <summary>
        /// Plays the role that Call plays in the other units. Both operators return this method as
        /// their delegate.
        /// </summary>
        public void Apply(IEffectLayerContext context)
        {
            if (parentEffects != null)
                parentEffects.ApplyAll(context);

            if (enabled)
                context.Register(effect);
        }

        public void Dispose()
        {
            effect.Dispose();
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class HSCBUnit : IDisposable
    {
        private HSCBEffectUnit effect;

        public HSCBUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            effect = new HSCBEffectUnit(graphicsDevice);
        }

        Spread<EffectLayerDelegate> parentEffects;
        bool enabled;

        [Metadata("flt.library.graphics.direct3d11.compositing.hscbunit", "HSCB", "Direct3D11", SubCategory = "EffectUnit",
          Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Apply(Spread<EffectLayerDelegate> parentEffects,
            [Default(true)] bool enabled,
            float hue,
            [Default(1.0f)] float saturation,
            float brightness,
            [Default(1.0f)] float contrast,
            EffectUnitMaskProperties maskProperties)
        {
            this.enabled = enabled;
            this.parentEffects = parentEffects;

            // Arguments are copied onto the effect's lowercase property fields one to one.
            // Saturation and contrast carry a Default of 1 on the operator, while hue and
            // brightness carry none.
            effect.EffectProperties.brightness = brightness;
            effect.EffectProperties.contrast = contrast;
            effect.EffectProperties.hueShift = hue;
            effect.EffectProperties.saturation = saturation;
            effect.EffectProperties.MaskProperties = maskProperties == null ? EffectUnitMaskProperties.Default : maskProperties;

            return Call;
        }

        /// <summary>
        /// Applies the parents, then registers the color adjustment if enabled.
        /// </summary>
        public void Call(IEffectLayerContext context)
        {
            if (parentEffects != null)
                parentEffects.ApplyAll(context);

            if (enabled)
                context.Register(effect);
        }

        public void Dispose()
        {
            effect.Dispose();
        }
    }
}
