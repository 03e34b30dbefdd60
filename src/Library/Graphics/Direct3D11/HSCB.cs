/*
 * Exposes a hue, saturation, brightness and contrast adjustment as a compositing node backed by
 * one HSCBEffect built from the graphics device. Apply passes a null input back as null, returns
 * the input unchanged when disabled, and otherwise renders through the effect.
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
	public class HSCB : IDisposable
    {
		/// <summary>
		/// Created once in the constructor and owned by this instance, which releases it in
		/// Dispose.
		/// </summary>
		private HSCBEffect effect;

		public HSCB(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}

			this.effect = new HSCBEffect(graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.compositing.hscb", "HSCB", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Apply(
			[Default(true)]bool enabled, 
			Texture2dReadView input, 
			EffectUnitMaskProperties maskProperties, 
			float hue, 
			float saturation = 1.0f, 
			float brightness = 0.0f, 
			float contrast = 1.0f, 
			float dryWet = 1.0f)
		{
			if (input == null)
			{
				return null;
			}

			// A disabled node returns the same view, so the mask and dryWet are ignored.
			if (!enabled)
			{
				return input;
			}

			// Contrast and brightness are passed in the reverse order of the node's parameters;
			// reordering either list changes which value the effect receives.
			return this.effect.Apply(input, maskProperties, hue, saturation, contrast, brightness, dryWet);
		}

		public void Dispose()
		{
			this.effect.Dispose();
		}
	}
}
