/*
 * Adds an alpha-reset unit after a chain of scene post processors. Apply stores the inputs and the
 * unit's mode and references, then returns Call as the delegate; when the scene runs it, Call
 * first registers the upstream processors. After them it registers this unit, but only when
 * enabled. The unit is built once in the constructor and reused on every Apply.
 */
namespace SeldaVik.Library.Graphics.Direct3D11
{
    using System;

    using SeldaVik.Core.Attributes;
    using SeldaVik.Core.Collections;
    using SeldaVik.Graphics.Direct3D11.SceneRenderer;
    using SeldaVik.Runtime.Attributes;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    [ServiceImporter]
    public class ResetAlpha: IDisposable
    {

        private ResetAlphaUnit unit;
        private bool enabled;
        private Spread<ScenePostProcessorDelegate> postProcessors;

        public ResetAlpha(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            unit = new ResetAlphaUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.scene.postprocessing.resetalpha", "ResetAlpha", "Direct3D11", SubCategory = "Scene.PostProcessor", Author = "samplemaker", HeaderKey = "layers")]
        [Operator(false)]
        public ScenePostProcessorDelegate Apply(Spread<ScenePostProcessorDelegate> postProcessors,
                [Default(true)]bool enabled,
                ResetAlphaUnit.Mode mode = ResetAlphaUnit.Mode.Depth,
                float depthReference = 1,
                int stencilReference = 0
                )
        {
            // These values are read later by Call, so the latest Apply wins for every following
            // run of the returned delegate.
            this.enabled = enabled;
            this.postProcessors = postProcessors;
            unit.EffectProperties.Mode = mode;
            unit.EffectProperties.DepthReference = depthReference;
            // The cast keeps the bit pattern, so -1 becomes 4294967295.
            unit.EffectProperties.StencilReference = (uint)stencilReference;

            return this.Call;
        }

        public void Call(IScenePostProcessorRegisterContext context)
        {
            // Upstream processors register first, so this unit comes after them in the chain.
            this.postProcessors.ApplyAll(context);

            if (this.enabled)
            {
                context.Register(this.unit);
            }
        }

        public void Dispose()
        {
            this.unit.Dispose();
        }
    }
}
