/*
 * Wraps an FXAA post-processing unit as a graph operator. Apply sets the quality and alpha option
 * on one reused unit and returns Call. Call applies the upstream post-processors and then
 * registers the unit when enabled.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using static SeldaVik.Graphics.Direct3D11.SceneRenderer.FxaaShaders;
using SeldaVik.Runtime.Attributes;

using SeldaVik;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
	[ServiceImporter()]
	public class Fxaa: IDisposable
	{
        private FxaaUnit unit;
        bool enabled;
        Spread<ScenePostProcessorDelegate> postProcessors;

		public Fxaa(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) {
				throw new ArgumentNullException("graphicsDevice");
            }
            // One unit per instance, shared by every Apply and released in Dispose.
            unit = new FxaaUnit(graphicsDevice);
		}


		[Metadata("flt.library.graphics.direct3d11.scene.postprocessing.fxaa", "Fxaa", "Direct3D11", SubCategory = "Scene.PostProcessor", Author = "daldetro", HeaderKey = "layers")]
		[Operator()]
        public ScenePostProcessorDelegate Apply(
				Spread<ScenePostProcessorDelegate> postProcessors,
				[Default(true)] bool enabled,
                FxaaQuality quality = FxaaQuality.Highest,
                bool preserveAlpha = true
				)
		{
            this.enabled = enabled;
            this.postProcessors = postProcessors;
            // Both options are written on every call, so omitted arguments reset them to Highest
            // and true.
            unit.EffectProperties.Quality = quality;
            unit.EffectProperties.PreserveAlpha = preserveAlpha;
            return Call;
		}

        public void Call(IScenePostProcessorRegisterContext context)
        {
            // Disabling skips only this unit; earlier post-processors still register.
            postProcessors.ApplyAll(context);
            if (enabled)
                context.Register(unit);
        }

        public void Dispose()
        {
            unit.Dispose();
        }
	}
}
