/*
 * Builds a normal map from one channel of its input. Apply prepares the effect with the input,
 * reference channel and scale, queues the effect's Apply on the command encoder, and returns the
 * effect's read view at once.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter, ComVisible(false)]
	public class GenerateNormalMap : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private GenerateNormalMapEffect effect;

		public GenerateNormalMap(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			// Kept to reach the command encoder on each Apply.
			this.graphicsDevice = graphicsDevice;

			this.effect = new GenerateNormalMapEffect(this.graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.compositing.generatenormalmap", "NormalMap", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Apply(
			[Default(true)]bool enabled, 
			Texture2dReadView input, 
			Core.Graphics.ColorChannel referenceChannel,
			float scale = 1.0f)
		{
			if (input == null)
			{
				return null;
			}

			// When disabled, the input itself is returned rather than a normal map, so the output
			// carries the input's colour data.
			if (!enabled)
			{
				return input;
			}

			this.effect.Prepare(input, referenceChannel, scale);
			this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("NormalMap", this.effect.Apply);
			return this.effect.ReadView;
		}

		public void Dispose()
		{
			this.effect.Dispose();
		}
	}
}
