/*
 * Wraps one ShiftRGBEffectUnit as a chainable layer. Apply copies the per-channel directions,
 * strength, control settings and mask onto the effect's properties and returns Call. When the
 * context invokes Call, every upstream delegate is applied first, and the shift effect is then
 * registered only if enabled.
 */
using SeldaVik.API;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class ShiftRGBUnit : IDisposable
    {
        private ShiftRGBEffectUnit effect;
        private Spread<EffectLayerDelegate> parentEffects;
        /// <summary>
        /// Set on each Apply and read later, when Call runs.
        /// </summary>
        private bool enabled = false;

        public ShiftRGBUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            effect = new ShiftRGBEffectUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.shiftrgbunit", "ShiftRGB", "Direct3D11", SubCategory = "EffectUnit", Author = "jdoe", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Apply(Spread<EffectLayerDelegate> parentEffects,
            [Default(true)] bool enabled,
            Vector2 redDirection,
            Vector2 greenDirection,
            Vector2 blueDirection,
            [Default(1.0f)] Vector3 strength,
            bool UseMaskAsControl,
            ShiftRGBControlMode ControlMode,
            Texture2dReadView ControlTexture,
            EffectUnitMaskProperties maskProperties)
        {
            this.enabled = enabled;
            this.parentEffects = parentEffects;
            // Values are stored on the single effect instance, so every delegate this node has
            // returned sees the latest settings.
            effect.EffectProperties.RedDirection = redDirection;
            effect.EffectProperties.GreenDirection = greenDirection;
            effect.EffectProperties.BlueDirection = blueDirection;
            effect.EffectProperties.Strength = strength;
            // A null mask falls back to EffectUnitMaskProperties.Default.
            effect.EffectProperties.MaskProperties = maskProperties ?? EffectUnitMaskProperties.Default;
            effect.EffectProperties.ControlMode = ControlMode;
            // ControlTexture is stored as given, null included, alongside the flag that selects
            // the mask as control input.
            effect.EffectProperties.ControlTexture = ControlTexture;
            effect.EffectProperties.MaskAsControl = UseMaskAsControl;
            // The returned delegate is bound to this instance and reads enabled and parentEffects
            // at call time.
            return Call;
        }

        public void Call(IEffectLayerContext context)
        {
            if (parentEffects != null)
            {
                parentEffects.ApplyAll(context);
            }

            // When disabled, only the upstream registrations from above take effect.
            if (enabled)
            {
                context.Register(effect);
            }
        }

        public void Dispose()
        {
            effect.Dispose();
        }
    }
}
