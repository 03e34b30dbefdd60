/*
 * Exposes a range fog post-processor as a graph operator. Apply copies every fog, plane, sun and
 * density-map input into the effect properties of one FogBasicUnit and returns Call as the
 * delegate. Call lets the upstream post-processors register first and then registers this unit if
 * enabled. The unit is created once in the constructor, reused by every Apply, and released by
 * Dispose.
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
using SeldaVik.Runtime.Attributes;

using SeldaVik;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
	[ServiceImporter()]
	public class FogBasic: IDisposable
	{
        /// <summary>
        /// Built once per instance; each Apply overwrites its properties instead of creating a new
        /// unit.
        /// </summary>
        private FogBasicUnit unit;
        bool enabled;
        Spread<ScenePostProcessorDelegate> postProcessors;

		public FogBasic(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) {
				throw new ArgumentNullException("graphicsDevice");
            }
            unit = new FogBasicUnit(graphicsDevice);
		}


		/// <summary>
		/// Color and vector defaults are given as float arrays because attribute arguments must be
		/// constants, which Color4, Vector3 and Vector4 values cannot be.
		/// </summary>
		[Metadata("flt.library.graphics.direct3d11.scene.postprocessing.fog", "RangeFog", "Direct3D11", SubCategory = "Scene.PostProcessor", Author = "daldetro", HeaderKey = "layers")]
		[Operator()]
        public ScenePostProcessorDelegate Apply(
				Spread<ScenePostProcessorDelegate> postProcessors,
				[Default(true)] bool enabled,
                [Default(false)] bool enablePlane,
                [Default(false)] bool enableSun,
                [Default(new float[] { 0f, 0f, 0f, 1f })] SharpDX.Color4 FogColor,
                float FogStart,
                [Default(1.0f)] float FogDensity,
                float FogPlaneToDistanceFactor,
                [Default(new float[] { 0, 1, 0, 0 })]SharpDX.Vector4 FogPlane,
                [Default(10f)] float FogPlaneRange,
                [Default(new float[] { 1f, 1f, 0f, 1f })] SharpDX.Color4 SunColor,
                [Default(new float[] {0f, 1f, 0f})] SharpDX.Vector3 sunDirection,
                [Default(1.0f)] float sunStrength,
                [Default(1.0f)] float sunPower,
                Texture2dReadView densityMapTexture,
                SharpDX.Direct3D11.SamplerState densityMapSampler
				)
		{
            this.enabled = enabled;
            this.postProcessors = postProcessors;
            // The sun and plane toggles are stored next to their settings. The plane and sun
            // values below are written whether or not their toggles are on.
            unit.EffectProperties.EnabledSun = enableSun;
            unit.EffectProperties.EnablePlane = enablePlane;
            unit.EffectProperties.OtherSettings.FogColor = FogColor;
            unit.EffectProperties.OtherSettings.FogDensity = FogDensity;
            unit.EffectProperties.OtherSettings.FogPlane = FogPlane;
            unit.EffectProperties.OtherSettings.FogStart = FogStart;

            unit.EffectProperties.OtherSettings.SunColor = SunColor;
            unit.EffectProperties.OtherSettings.sunDirection = sunDirection;
            unit.EffectProperties.OtherSettings.sunPower = sunPower;
            unit.EffectProperties.OtherSettings.sunStrength = sunStrength;

            // The texture and sampler are stored as given, null included, and no check is made
            // here.
            unit.EffectProperties.DensityMapTexture = densityMapTexture;
            unit.EffectProperties.DensityMapSampler = densityMapSampler;
            unit.EffectProperties.OtherSettings.FogPlaneToDistanceFactor = FogPlaneToDistanceFactor;
            unit.EffectProperties.OtherSettings.FogPlaneRange = FogPlaneRange;
            return Call;
		}

        /// <summary>
        /// Upstream post-processors register first, so this unit comes after them. When disabled,
        /// the chain is still applied and only this unit is left out.
        /// </summary>
        public void Call(IScenePostProcessorRegisterContext context)
        {
            postProcessors.ApplyAll(context);
            if (enabled)
                context.Register(unit);
        }

        public void Dispose()
        {
            // Releases the unit built in the constructor; the device itself is not disposed.
            unit.Dispose();
        }
	}
}
