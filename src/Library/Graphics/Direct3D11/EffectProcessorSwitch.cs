/*
 * Holds several spreads of effect-layer delegates and applies only the one picked by index. The
 * picked layers record commands into a layer context that is cleared on each call. A processor
 * context then renders those commands with the mask texture and output size into the returned
 * view.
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
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter, ComVisible(false)]
	public class EffectProcessorSwitch : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private EffectLayerContext layerContext;
		private EffectProcessorContext processorContext;

		public EffectProcessorSwitch(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice = graphicsDevice;

			this.layerContext = new EffectLayerContext();
			this.processorContext = new EffectProcessorContext(this.graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.renderers.effectswitcher", "EffectSwitcher", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView ApplyEffects(
			Texture2dReadView input,
			Texture2dReadView maskTexture,
			[DataCollector] IReadOnlyList<Spread<EffectLayerDelegate>> effectLayers,
			[Default(0)]int index,
			[Default(true)]bool enabled,
			[Default(true)]bool useInputSize,
			[Default(1280)]int width,
			[Default(720)]int height,
			[Default(1.0f)]float dryWet)
		{
			if (input == null)
			{
				return null;
			}

			if (!enabled)
			{
				return input;
			}

			if (effectLayers == null || effectLayers.Count == 0)
			{
				return input;
			}

			// InfiniteModIndexer turns index into the position within effectLayers from which the
			// single spread to apply is taken; the other spreads are ignored on this call.
			var _index = Utilities.InfiniteModIndexer(index, effectLayers.Count);
			var layers = effectLayers[_index];

			// An empty selected spread returns the input, as does one whose delegates record no
			// commands.
			if(layers.SliceCount == 0)
			{
				return input;
			}

			// Cleared before recording so that commands from an earlier selection do not carry
			// over.
			this.layerContext.Clear();
			for (int i = 0; i < layers.SliceCount; i++)
			{
				if (layers[i] != null)
				{
					layers[i](this.layerContext);
				}
			}

			if (this.layerContext.Commands.Count == 0)
			{
				return input;
			}

			this.processorContext.MaskTexture = maskTexture;

			// Output size follows the input unless useInputSize is false; then width by height is
			// used, 1280 by 720 by default.
			Size2 outputSize = !useInputSize ? new Size2(width, height) : input.Size;

			return this.processorContext.Apply(input, outputSize, this.layerContext.Commands, dryWet);
		}

		public void Dispose()
		{
			this.processorContext.Dispose();
		}
	}
}
