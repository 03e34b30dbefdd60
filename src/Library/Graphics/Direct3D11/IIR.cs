/*
 * Prepares an IIR effect with the input and an amount, 1 by default, then queues the effect's
 * Apply on the device's command encoder and returns the effect's read view.
 */
using SeldaVik.Core;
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
	public class IIR : IDisposable
    {
		private Direct3D11GraphicsDevice graphicsDevice;
		private IIREffect effect;

		public IIR(Direct3D11GraphicsDevice graphicsDevice)
        {
			if(graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice = graphicsDevice;
			
			this.effect = new IIREffect(graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.compositing.iir", "IIR", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Apply(
			[Default(true)]bool enabled,
			Texture2dReadView input,
			[Default(1.0f)]float amount)
		{
			// With enabled false the input is passed straight through, null included, so the null
			// check below only runs for an enabled node.
			if (!enabled)
			{
				return input;
			}

			if (input == null)
			{
				return null;
			}

			// The work is queued under the label IIR rather than run inside this call.
			this.effect.Prepare(input, amount);
			this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("IIR", this.effect.Apply);
			return this.effect.ReadView;
		}

		public void Dispose()
		{
			this.effect.Dispose();
		}
	}
}
