/*
 * Wraps a gradient lookup effect: Apply checks its inputs, hands them to the effect's Prepare,
 * queues the effect's Apply on the device's command encoder and returns the effect's read view.
 * The device is kept only to reach that encoder. The effect is built once in the constructor and
 * released by Dispose.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter, ComVisible(false)]
	public class ApplyGradient : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private ApplyGradientEffect effect;

		public ApplyGradient(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice = graphicsDevice;

			this.effect = new ApplyGradientEffect(graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.compositing.applygradient", "ApplyGradientLUT", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Apply(
			[Default(true)]bool enabled,
			Texture2dReadView input,
			Texture1dReadView gradient,
			SamplerState samplerState,
			float scale = 1.0f,
			float bias = 0.0f)
		{
			if (input == null)
			{
				return null;
			}

			if (!enabled)
			{
				return input;
			}

			// A disabled node, or one with no gradient, passes the input view through unchanged,
			// so nothing is queued.
			if (gradient == null)
			{
				return input;
			}

			this.effect.Prepare(input, gradient, samplerState, scale, bias);
			// The render work is queued under a label rather than run inside this call.
			this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Apply Gradient LUT", this.effect.Apply);
			return this.effect.ReadView;
		}

		public void Dispose()
		{
			this.effect.Dispose();
		}
	}
}
