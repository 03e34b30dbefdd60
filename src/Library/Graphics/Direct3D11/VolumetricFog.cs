/*
 * Exposes a volumetric fog post-processor as a graph operator. Apply stores the step count and
 * density map on one reused unit. It writes the fog and sun settings, with colors premultiplied to
 * RGB and the density transform transposed, and returns Call. Call applies upstream
 * post-processors and then registers the unit when enabled.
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
using static SeldaVik.Graphics.Direct3D11.SceneRenderer.FogShaders;
using SeldaVik.Runtime.Attributes;

using SeldaVik;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
	[ServiceImporter()]
	public class VolumetricFog: IDisposable
	{
        private VolumetricFogUnit unit;
        bool enabled;
        Spread<ScenePostProcessorDelegate> postProcessors;

		public VolumetricFog(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) {
				throw new ArgumentNullException("graphicsDevice");
            }
            // Created once per instance and released in Dispose.
            unit = new VolumetricFogUnit(graphicsDevice);
		}


		[Metadata("flt.library.graphics.direct3d11.scene.postprocessing.volumetricfog", "VolumetricFog", "Direct3D11", SubCategory = "Scene.PostProcessor", Author = "daldetro", HeaderKey = "layers")]
		[Operator()]
        public ScenePostProcessorDelegate Apply(
				Spread<ScenePostProcessorDelegate> postProcessors,
				[Default(true)] bool enabled,
                [Default(StepCount._64)]StepCount StepCount,
                [Default(new float[] { 0f, 0f, 0f, 1f })] SharpDX.Color4 FogColor,
                float FogStart,
                [Default(1.0f)] float FogDensity,
                [Default(new float[] { 1f, 1f, 0f, 1f })] SharpDX.Color4 SunColor,
                [Default(new float[] { 0f, 1f, 0f })] SharpDX.Vector3 sunDirection,
                [Default(1.0f)] float volumdDensityFactor,
                Texture3dReadView densityMapTexture,
                SharpDX.Direct3D11.SamplerState densityMapSampler,
                SharpDX.Matrix densityMapTransform
				)
		{
            this.enabled = enabled;
            this.postProcessors = postProcessors;

            // Texture, sampler and transform are taken as given; null texture or sampler is stored
            // unchecked.
            unit.EffectProperties.DensityMapTexture = densityMapTexture;
            unit.EffectProperties.DensityMapSampler = densityMapSampler;
            unit.EffectProperties.StepCount = StepCount;

            // Premultiply scales RGB by alpha and drops alpha. Example: (1,1,0,0.5) becomes
            // (0.5,0.5,0), and an alpha of 0 gives black. Sun color is treated the same way.
            unit.EffectProperties.Settings.FogColor = SharpDX.Color4.Premultiply(FogColor).ToVector3();
            unit.EffectProperties.Settings.fogDensity = FogDensity;
            unit.EffectProperties.Settings.FogStart = FogStart;
            unit.EffectProperties.Settings.SunColor = SharpDX.Color4.Premultiply(SunColor).ToVector3();
            unit.EffectProperties.Settings.sunDirection = sunDirection;
            unit.EffectProperties.Settings.volumeFactor = volumdDensityFactor;
            // The density-map transform is stored transposed, with rows and columns swapped.
            // ProjectTexture, by contrast, stores its matrix untransposed.
            unit.EffectProperties.Settings.VolumeDensityTransform = SharpDX.Matrix.Transpose(densityMapTransform);
            return Call;
		}

        public void Call(IScenePostProcessorRegisterContext context)
        {
            // Upstream post-processors register before this unit, and disabling skips only this
            // unit.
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
