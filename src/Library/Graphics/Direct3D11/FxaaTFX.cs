/*
 * Wraps FXAA. Apply prepares the effect with the input, quality and alpha option, queues the
 * effect's Apply on the device's command encoder under the label Fxaa, and returns the effect's
 * read view. The device is stored to reach that encoder, and the effect it builds is disposed with
 * this object.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter, ComVisible(false)]
	public class FxaaTFX : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private FxaaEffect effect;

		public FxaaTFX(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice = graphicsDevice;

			this.effect = new FxaaEffect(this.graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.compositing.fxaa", "Fxaa", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Apply(
			[Default(true)]bool enabled, 
			Texture2dReadView input, 
			FxaaShaders.FxaaQuality quality = FxaaShaders.FxaaQuality.Highest,
			bool preserveAlpha = true)
		{
			if (input == null)
			{
				return null;
			}

			// A null input gives null; a disabled node hands back the input and queues nothing.
			if (!enabled)
			{
				return input;
			}

			this.effect.Prepare(input, quality, preserveAlpha);
			this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Fxaa", this.effect.Apply);
			return this.effect.ReadView;
		}

		public void Dispose()
		{
			this.effect.Dispose();
		}
	}
}
