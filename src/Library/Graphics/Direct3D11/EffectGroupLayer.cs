/*
 * Merges several spreads of effect-layer delegates into one delegate. Group stores the spreads and
 * returns the bound Apply, which runs every non-null spread in order against one layer context.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime.Attributes;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter, ComVisible(false)]
	public class EffectGroupLayer
    {
		private Spread<EffectLayerDelegate>[] parentLayers;

		[Metadata("flt.library.graphics.direct3d11.layers.effectgroup", "EffectGroup", "Direct3D11", SubCategory = "EffectUnit", Author = "daldetro", HeaderKey = "layers")]
		[Operator(false)]
		public EffectLayerDelegate Group(params Spread<EffectLayerDelegate>[] parentLayers)
		{
			// Kept in a field, so a delegate returned earlier also sees the spreads from the
			// latest Group call.
			this.parentLayers = parentLayers;
			return Apply;
		}

		private void Apply(IEffectLayerContext layerContext)
		{
			for (int i = 0; i < parentLayers.Length; i++)
			{
				if (parentLayers[i] != null)
				{
					parentLayers[i].ApplyAll(layerContext);
				}
			}
		}
	}
}
