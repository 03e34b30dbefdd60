/*
 * Wraps one VignetteEffectUnit as a chainable layer. Apply copies the radius, softness, intensity,
 * aspect flag and mask onto the effect and returns Call. When the context invokes Call, all
 * upstream delegates are applied before the vignette is registered, and the vignette is skipped
 * when disabled.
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
    public class VignetteUnit : IDisposable
    {
        private VignetteEffectUnit effect;
        private Spread<EffectLayerDelegate> parentEffects;
        /// <summary>
        /// Stored by Apply and read only when the returned delegate runs.
        /// </summary>
        private bool enabled = false;

        public VignetteUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            effect = new VignetteEffectUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.vignetteunit", "Vignette", "Direct3D11", SubCategory = "EffectUnit", Author = "jdoe", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Apply(Spread<EffectLayerDelegate> parentEffects,
            [Default(true)] bool enabled,
            float radius = 0.75f,
            float softness = 0.45f,
            float intensity = 0.5f,
            bool useAspect = true,
            EffectUnitMaskProperties maskProperties = null)
        {
            this.enabled = enabled;
            this.parentEffects = parentEffects;
            // A null mask falls back to EffectUnitMaskProperties.Default.
            effect.EffectProperties.MaskProperties = maskProperties ?? EffectUnitMaskProperties.Default;
            effect.EffectProperties.Radius = radius;
            effect.EffectProperties.Softness = softness;
            effect.EffectProperties.Intensity = intensity;
            effect.EffectProperties.UseAspect = useAspect;
            // The bound delegate reads the fields at call time, so a later Apply changes what
            // earlier returned delegates do.
            return Call;
        }

        /// <summary>
        /// Upstream first, then this effect; when disabled, earlier layers still register.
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
