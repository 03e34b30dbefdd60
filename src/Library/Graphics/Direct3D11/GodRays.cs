/*
 * Wraps a god-rays effect. Apply sends the input, light position, sample count and the five
 * shaping factors to the effect's Prepare, queues the effect's Apply on the device's command
 * encoder as God Rays, and returns the effect's read view. The effect is created in the
 * constructor and disposed with this object.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter, ComVisible(false)]
	public class GodRays : IDisposable
    {
		private Direct3D11GraphicsDevice graphicsDevice;
		private GodRaysEffect effect;

		public GodRays(Direct3D11GraphicsDevice graphicsDevice)
        {
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice = graphicsDevice;
			
			this.effect = new GodRaysEffect(graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.compositing.godrays", "GodRays", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Apply(
			[Default(true)]bool enabled,
			Texture2dReadView input, 
			[Default(new float[] { 0.5f, 0.5f })]
			Vector2 lightPosition,

			GodRaysShaders.SampleCount sampleCount = GodRaysShaders.SampleCount.ThirtyTwo,
			float illuminationDecay = 0.5f,
			float density = 0.1f,
			float weight = 0.2f,
			float decay = 1.0f,
			float exposure = 1.0f)
		{
			// Checked before the null test. A disabled node returns the input, which is null when
			// there is no input, so both paths give null for a null input.
			if (!enabled)
			{
				return input;
			}

			if (input == null)
			{
				return null;
			}

			this.effect.Prepare(input, lightPosition, sampleCount, illuminationDecay, density, weight, decay, exposure);
			this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("God Rays", this.effect.Apply);
			return this.effect.ReadView;
		}

		public void Dispose()
		{
			this.effect.Dispose();
		}
	}
}
