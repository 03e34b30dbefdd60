/*
 * Wraps a disc blur effect. After its checks, Apply calls the effect's Apply with the input, mask
 * settings, blur width and dry/wet mix, and returns the resulting view. The effect is owned by
 * this object and disposed with it.
 */
using SeldaVik.Core;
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
	public class DiscBlurNode : IDisposable
    {
		private DiscBlurEffect effect;

		public DiscBlurNode(Direct3D11GraphicsDevice graphicsDevice)
        {
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			
			this.effect = new DiscBlurEffect(graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.compositing.discblur", "DiscBlur", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help="")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Apply(
			[Default(true)]bool enabled,
			Texture2dReadView input, 
			EffectUnitMaskProperties maskProperties, 
			float width = 2.0f, 
			float dryWet = 1.0f)
		{
			if (input == null)
			{
				return null;
			}

			// A disabled node passes the input through, so no blur runs and no new view is
			// produced.
			if (!enabled)
			{
				return input;
			}

			return this.effect.Apply(input, maskProperties, width, dryWet);
		}

		public void Dispose()
		{
			this.effect.Dispose();
		}
	}
}
