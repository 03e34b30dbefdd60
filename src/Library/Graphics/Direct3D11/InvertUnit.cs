/*
 * Wraps one InvertEffectUnit as a chainable layer. Apply records the enabled flag, the upstream
 * delegates, the mode and the mask, then returns Call. When the layer context later invokes Call,
 * it applies every upstream delegate first and then registers the invert effect, so effects stack
 * in upstream-first order.
 */
using SeldaVik.API;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class InvertUnit : IDisposable
    {
        private InvertEffectUnit effect;
        private Spread<EffectLayerDelegate> parentEffects;
        /// <summary>
        /// Written by Apply but read only when Call runs, so it controls registration at call time.
        /// </summary>
        private bool enabled = false;

        public InvertUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            effect = new InvertEffectUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.invertunit", "Invert", "Direct3D11", SubCategory = "EffectUnit", Author = "jdoe", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Apply(Spread<EffectLayerDelegate> parentEffects,
            [Default(true)] bool enabled,
            InvertShaders.Mode mode,
            EffectUnitMaskProperties maskProperties)
        {
            this.enabled = enabled;
            this.parentEffects = parentEffects;
            effect.EffectProperties.Mode = mode;
            // A null mask falls back to EffectUnitMaskProperties.Default.
            effect.EffectProperties.MaskProperties = maskProperties ?? EffectUnitMaskProperties.Default;
            // Returns a delegate bound to this instance, which reads the fields when invoked, so a
            // later Apply changes what a previously returned delegate does.
            return Call;
        }

        public void Call(IEffectLayerContext context)
        {
            // With no upstream spread, only this node's effect can be registered.
            if (parentEffects != null)
            {
                parentEffects.ApplyAll(context);
            }

            // Even when disabled, the upstream delegates above have already run, so earlier layers
            // still register and only this effect is left out.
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
