/*
 * Wraps one SobelEffectUnit as a chainable layer. Apply stores the threshold, the mode, an
 * optional control texture and the mask on the effect and returns Call. When invoked, Call applies
 * all upstream delegates before registering the Sobel effect, and only registers it when enabled.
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
    public class SobelUnit : IDisposable
    {
        private SobelEffectUnit effect;
        private Spread<EffectLayerDelegate> parentEffects;
        /// <summary>
        /// Captured by Apply and consulted only when Call runs.
        /// </summary>
        private bool enabled = false;

        public SobelUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            effect = new SobelEffectUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.sobelunit", "Sobel", "Direct3D11", SubCategory = "EffectUnit", Author = "jdoe", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Apply(Spread<EffectLayerDelegate> parentEffects,
            [Default(true)] bool enabled,
            float threshold = 2f,
            SobelEffectUnit.Mode mode = SobelEffectUnit.Mode.Luminance,
            Texture2dReadView controlTexture = null,
            EffectUnitMaskProperties maskProperties= null)
        {
            this.enabled = enabled;
            this.parentEffects = parentEffects;
            // A null mask falls back to EffectUnitMaskProperties.Default.
            effect.EffectProperties.MaskProperties = maskProperties ?? EffectUnitMaskProperties.Default;
            effect.EffectProperties.ApplyMode = mode;
            effect.EffectProperties.ControlTexture = controlTexture;
            effect.EffectProperties.Threshold = threshold;
            // Call is private, but the delegate created here is bound to it, so callers can still
            // invoke it through the returned value.
            return Call;
        }

        /// <summary>
        /// Upstream first, then this effect, which keeps layer order; when disabled, upstream
        /// layers still register.
        /// </summary>
        private void Call(IEffectLayerContext context)
        {
            if (parentEffects != null)
            {
                parentEffects.ApplyAll(context);
            }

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
