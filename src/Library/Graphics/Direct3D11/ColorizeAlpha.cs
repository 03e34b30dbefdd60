/*
 * Tints its input through a colorize-alpha effect, forwarding the colour, mask and the two flag
 * options, and returns the view the effect's Apply gives back. The effect is created from the
 * device in the constructor and released by Dispose.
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
	public class ColorizeAlpha : IDisposable
    {
		private ColorizeAlphaEffect effect;

		public ColorizeAlpha(Direct3D11GraphicsDevice graphicsDevice)
        {
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			
			this.effect = new ColorizeAlphaEffect(graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.compositing.colorizealpha", "ColorizeAlpha", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Apply(
			[Default(true)]bool enabled,
			Texture2dReadView input, 
			EffectUnitMaskProperties maskProperties, 
			[Default(1.0f)]Color4 color, 
			bool presetToGray,
			bool setLuminanceAsAlpha,
			float dryWet = 1.0f)
		{
			// Enabled is checked before null, but a null input still yields null either way: when
			// disabled, the input is returned as it is, null or not.
			if (!enabled)
			{
				return input;
			}

			if (input == null)
			{
				return null;
			}

			return this.effect.Apply(input, maskProperties, color, presetToGray, setLuminanceAsAlpha, dryWet);
		}

		public void Dispose()
		{
			this.effect.Dispose();
		}
	}
}
