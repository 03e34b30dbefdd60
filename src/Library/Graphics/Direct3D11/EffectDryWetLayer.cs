/*
 * Wraps a group of effect layers in a dry/wet mix: DryWet stores the mix amount, the opacity mode
 * and the parent layers, then returns Apply as the layer delegate that attaches the commands.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;
using System.Runtime;
using SeldaVik.Core;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ComVisible(false)]
	[ServiceImporter]
	public class EffectDryWetLayer
	{
		// properties
		private float dryWet;
		private Spread<EffectLayerDelegate> parentLayers;
		private OpacityOperationMode mode;

		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.layers.drywet", "DryWet", "Direct3D11", SubCategory = "EffectGroup", Author = "daldetro", HeaderKey = "layers")]
		public EffectLayerDelegate DryWet(Spread<EffectLayerDelegate> parentLayers, [Default(1)]float dryWet, [Default(OpacityOperationMode.Multiply)] OpacityOperationMode mode)
		{
			this.dryWet = dryWet;
			this.mode = mode;
			this.parentLayers = parentLayers;
			return Apply;
		}

		/// <summary>
		/// Brackets the parents' commands with a push and a pop so they run inside the dry/wet
		/// scope; with no parent layers nothing is attached, not even the push.
		/// </summary>
		private void Apply(IEffectLayerContext layerContext)
		{
			if (parentLayers != null)
			{
				layerContext.AttachCommand(PushDryWetCommand);
				parentLayers.ApplyAll(layerContext);
				layerContext.AttachCommand(ctx => ctx.PopDryWet());
			}
		}

		/// <summary>
		/// Reads the fields when the command runs, not when it is attached.
		/// </summary>
		private void PushDryWetCommand(IEffectProcessorContext ctx)
		{
			ctx.PushDryWet(dryWet, mode);
		}

	}
}
