/*
 * Exposes an ambient-occlusion post-processor as a graph operator. Apply writes the sampling
 * radius, bias, step size, strength, resolution and blur settings onto a single HbaoUnit made in
 * the constructor, then returns Call. Call first applies the upstream post-processors and then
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
using static SeldaVik.Graphics.Direct3D11.SceneRenderer.HbaoShaders;
using SeldaVik.Runtime.Attributes;

using SeldaVik;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
	[ServiceImporter()]
	public class Hbao: IDisposable
	{
        private HbaoUnit unit;
        bool enabled;
        Spread<ScenePostProcessorDelegate> postProcessors;

		public Hbao(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) {
				throw new ArgumentNullException("graphicsDevice");
            }
            // The unit lives as long as this object and is reused by each Apply.
            unit = new HbaoUnit(graphicsDevice);
		}


		[Metadata("flt.library.graphics.direct3d11.scene.postprocessing.hbao", "Hbao", "Direct3D11", SubCategory = "Scene.PostProcessor", Author = "daldetro", HeaderKey = "layers")]
		[Operator()]
        public ScenePostProcessorDelegate Apply(
				Spread<ScenePostProcessorDelegate> postProcessors,
				[Default(true)] bool enabled,
                float Radius = 10.0f,
                float AngleBias = 10.0f,
                StepSize StepSize = StepSize.Four,
                float Strength = 1.0f,
                float PowerExponent = 1.0f,
                bool FullResolution = true,

                KernelRadius BlurRadius = KernelRadius.Eight,
                float BlurSharpness = 1f,
                bool useAoFactor = false
				)
		{
            // All nine settings are written on every call. An argument left at its default
            // therefore replaces whatever an earlier call set.
            this.enabled = enabled;
            this.postProcessors = postProcessors;
            unit.EffectProperties.AngleBias = AngleBias;
            unit.EffectProperties.BlurRadius = BlurRadius;
            unit.EffectProperties.BlurSharpness = BlurSharpness;
            unit.EffectProperties.FullResolution = FullResolution;
            unit.EffectProperties.PowerExponent = PowerExponent;
            unit.EffectProperties.Radius = Radius;
            unit.EffectProperties.StepSize = StepSize;
            unit.EffectProperties.Strength = Strength;
            unit.EffectProperties.UseAOFactor = useAoFactor;
            return Call;
		}

        public void Call(IScenePostProcessorRegisterContext context)
        {
            // Upstream units register before this one; when disabled, only this unit is skipped.
            postProcessors.ApplyAll(context);
            if (enabled)
                context.Register(unit);
        }

        public void Dispose()
        {
            // Disposes the unit created in the constructor.
            unit.Dispose();
        }
	}
}
