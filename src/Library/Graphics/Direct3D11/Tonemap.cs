/*
 * Exposes a tonemapping post-processor as a graph operator. Apply copies the curve, white point,
 * exposure, gamma, key and average inputs onto one TonemapUnit that lives for the life of this
 * object. It then returns Call, which applies the upstream post-processors before registering the
 * unit when enabled. Dispose releases the unit.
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
	public class Tonemap: IDisposable
	{
        private TonemapUnit unit;
        bool enabled;
        Spread<ScenePostProcessorDelegate> postProcessors;

		public Tonemap(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) {
				throw new ArgumentNullException("graphicsDevice");
            }
            // One unit per instance, reused by every Apply.
            unit = new TonemapUnit(graphicsDevice);
		}


		[Metadata("flt.library.graphics.direct3d11.scene.postprocessing.tonemap", "Tonemap", "Direct3D11", SubCategory = "Scene.PostProcessor", Author = "daldetro", HeaderKey = "layers")]
		[Operator()]
        public ScenePostProcessorDelegate Apply(
				Spread<ScenePostProcessorDelegate> postProcessors,
				[Default(true)] bool enabled,
                float shoulderStrength=0.23f,
                float linearStrength=0.33f,
                float linearAngle=0.10f,
                float toeStrength=0.20f,
                float toeNumerator=0.01f,
                float toeDenominator=0.30f,
                float linearWhitePointValue=2,
                float exposureBias=2,
                float InverseGamma=0.45f,
                float Keying=0.25f,
                float Average=0.50f
				)
		{
            // All eleven inputs are copied on each call. The order differs from the parameter
            // list, but each value goes to its own property, so order has no effect.
            this.enabled = enabled;
            this.postProcessors = postProcessors;
            unit.EffectProperties.Average = Average;
            unit.EffectProperties.exposureBias = exposureBias;
            unit.EffectProperties.InverseGamma = InverseGamma;
            unit.EffectProperties.Keying = Keying;
            unit.EffectProperties.linearAngle = linearAngle;
            unit.EffectProperties.linearStrength = linearStrength;
            unit.EffectProperties.linearWhitePointValue = linearWhitePointValue;
            unit.EffectProperties.shoulderStrength = shoulderStrength;
            unit.EffectProperties.toeDenominator = toeDenominator;
            unit.EffectProperties.toeNumerator = toeNumerator;
            unit.EffectProperties.toeStrength = toeStrength;
            return Call;
		}

        public void Call(IScenePostProcessorRegisterContext context)
        {
            // Earlier post-processors register first. When disabled, they still register and only
            // this unit is skipped.
            postProcessors.ApplyAll(context);
            if (enabled)
                context.Register(unit);
        }

        public void Dispose()
        {
            // Disposes the unit built in the constructor.
            unit.Dispose();
        }
	}
}
