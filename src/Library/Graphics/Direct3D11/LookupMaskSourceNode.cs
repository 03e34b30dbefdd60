/*
 * Fills a single LookupMaskSource either from separate lookup and alpha-mask textures or from one
 * packed lookup texture, and returns it.
 */
using System.Runtime.InteropServices;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ComVisible(false)]
	[ServiceImporter]
	public class LookupMaskSourceNode
	{
		/// <summary>
		/// Both methods change and return this same instance, so every caller holds one shared
		/// object, and a value set by one method stays until it is overwritten.
		/// </summary>
		readonly LookupMaskSource unit = new LookupMaskSource();

		[Metadata("flt.library.graphics.direct3d11.compositing.lookupmasksource", "SplitLookupMaskSource", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		public LookupMaskSource Split(Texture2dReadView lookupTexture, Texture2dReadView alphaMaskTexture, bool useRedChannel)
		{
			unit.MaskTexture = alphaMaskTexture;
			unit.LayoutTexture = lookupTexture;
			unit.UseMaskRed = useRedChannel;
			return unit;
		}

		[Metadata("flt.library.graphics.direct3d11.compositing.lookupmasksourcepacked", "PackedLookupMaskSource", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		public LookupMaskSource Packed(Texture2dReadView lookupTexture)
		{
			unit.LayoutTexture = lookupTexture;
			unit.IsLayoutPacked = true;
			return unit;
		}
	}
}
