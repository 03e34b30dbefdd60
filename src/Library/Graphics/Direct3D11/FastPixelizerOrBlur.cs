/*
 * Exposes one effect object as two graph nodes, pixelize and blur, each taking an input texture, a
 * mask, an amount and a dry/wet mix. Each node returns null for a null input and passes the input
 * through when disabled, before the effect is touched. Otherwise the effect's result is returned.
 * The effect is created once in the constructor and disposed with the node.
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
	public class FastPixelizerOrBlur : IDisposable
	{
		/// <summary>
		/// This one effect instance backs both Pixelize and Blur, and this node owns it.
		/// </summary>
		private FastPixelizeOrBlurEffect pob;

		/// <summary>
		/// Throws on a null device, because the effect is built from it.
		/// </summary>
		public FastPixelizerOrBlur(Direct3D11GraphicsDevice graphicsDevice)
        {
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			
			this.pob = new FastPixelizeOrBlurEffect(graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.compositing.fastpixelize", "FastPixelize", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Pixelize(
			[Default(true)]bool enabled,
			Texture2dReadView input,
			EffectUnitMaskProperties maskProperties,
			float amount = 0.0f,
			float dryWet = 1.0f)
		{
			// A missing input yields null, so downstream nodes get no texture.
			if (input == null)
			{
				return null;
			}

			if (!enabled)
			{
				return input;
			}

			// One effect serves both nodes; false selects pixelize and true selects blur, so both
			// share the same output target.
			return this.pob.Apply(input, maskProperties, false, amount, dryWet);
		}

		[Metadata("flt.library.graphics.direct3d11.compositing.fastblur", "FastBlur", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Blur(
			[Default(true)]bool enabled,
			Texture2dReadView input,
			EffectUnitMaskProperties maskProperties,
			float amount = 0.0f,
			float dryWet = 1.0f)
		{
			if (input == null)
			{
				return null;
			}

			if (!enabled)
			{
				return input;
			}

			// Blur and Pixelize share a single output, so using both on one instance in a frame
			// overwrites the first result.
			return this.pob.Apply(input, maskProperties, true, amount, dryWet);
		}

		/// <summary>
		/// Disposing the shared effect ends both nodes on this instance at once.
		/// </summary>
		public void Dispose()
		{
			this.pob.Dispose();
		}
	}
}
