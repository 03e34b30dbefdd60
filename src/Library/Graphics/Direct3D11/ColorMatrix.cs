/*
 * Wraps a colour-matrix effect, calling the effect's Apply directly and returning the view that
 * call gives back. The device is checked and passed to the effect but not stored. Dispose releases
 * the effect.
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
	public class ColorMatrix : IDisposable
    {
		private ColorMatrixEffect effect;

		public ColorMatrix(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			
			this.effect = new ColorMatrixEffect(graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.compositing.colormatrix", "ColorMatrix", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help="")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Apply(
			[Default(true)]bool enabled,
			EffectUnitMaskProperties maskProperties, 
			Texture2dReadView input,
			Matrix matrix,
			float dryWet = 1.0f)
		{
			if (input == null)
			{
				return null;
			}

			// A null input yields null and a disabled node returns the input itself; otherwise the
			// input, mask settings, matrix and dry/wet mix go straight to the effect.
			if (!enabled)
			{
				return input;
			}

			return this.effect.Apply(input, maskProperties, matrix, dryWet);
		}

		public void Dispose()
		{
			this.effect.Dispose();
		}
	}
}
