/*
 * Inverts its input through an invert effect, passing the mode, mask settings and dry/wet mix to
 * the effect's Apply and returning the view it produces. The call goes straight to the effect,
 * with no command encoder step.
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
	public class InvertTFX : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private InvertEffect effect;

		public InvertTFX(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice = graphicsDevice;

			this.effect = new InvertEffect(this.graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.compositing.invert", "Invert", 
			"Direct3D11", 
			SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Apply(
			[Default(true)]bool enabled,
			Texture2dReadView input,
			EffectUnitMaskProperties maskProperties,
			InvertShaders.Mode mode, 
			float dryWet = 1.0f)
		{
			if (input == null)
			{
				return null;
			}

			// A null input gives null; a disabled node returns the input unchanged and the effect
			// is not touched.
			if (!enabled)
			{
				return input;
			}

			return this.effect.Apply(input, maskProperties, mode, dryWet);
		}

		public void Dispose()
		{
			this.effect.Dispose();
		}
	}
}
