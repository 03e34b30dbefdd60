/*
 * Runs a list of effect-layer delegates over a texture. Each delegate records commands into a
 * shared layer context, which is cleared first. The recorded commands, the mask texture and the
 * chosen output size then go to a processor context, whose Apply produces the returned view. Both
 * contexts are created once and reused on every call.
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
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter, ComVisible(false)]
	public class EffectProcessor : IDisposable
    {
		private Direct3D11GraphicsDevice graphicsDevice;
		private EffectLayerContext layerContext;
		private EffectProcessorContext processorContext;

		public EffectProcessor(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice = graphicsDevice;

			this.layerContext = new EffectLayerContext();
			this.processorContext = new EffectProcessorContext(this.graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.renderers.effectProcessor", "EffectProcessor", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView ApplyEffects(
			Spread<EffectLayerDelegate> effectLayers, 
			Texture2dReadView input, 
			Texture2dReadView maskTexture, 
			[Default(true)]bool enabled,
			[Default(true)]bool useInputSize,
			int width = 1280, int height = 720,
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

			if (effectLayers == null || effectLayers.SliceCount == 0)
			{
				return input;
			}

			// Clearing first keeps commands from the previous call out of this one; each non-null
			// delegate then appends to the same context in slice order.
			this.layerContext.Clear();
			for (int i = 0; i < effectLayers.SliceCount; i++)
			{
				if (effectLayers[i] != null)
				{
					effectLayers[i](this.layerContext);
				}
			}

			// Layers that recorded nothing leave the input untouched.
			if (this.layerContext.Commands.Count == 0)
			{
				return input;
			}

			this.processorContext.MaskTexture = maskTexture;

			// With useInputSize set, the output matches the input; otherwise width and height are
			// used, 1280 by 720 by default.
			Size2 outputSize = !useInputSize ? new Size2(width, height) : input.Size;

			return this.processorContext.Apply(input, outputSize, this.layerContext.Commands, dryWet);
		}

		public void Dispose()
		{
			Utilities.SafeDispose(ref this.processorContext);
		}
	}
}
