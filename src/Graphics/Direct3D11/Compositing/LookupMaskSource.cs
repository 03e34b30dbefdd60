/*
 * Holds optional mask and layout textures plus two flags. Each Is…Enabled property is true exactly
 * when its texture is non-null, so assigning null switches it off.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
	[ComVisible(false)]
	public class LookupMaskSource
	{
		public Texture2dReadView MaskTexture = null;
		public Texture2dReadView LayoutTexture = null;
		public bool IsLayoutPacked = false;
		public bool UseMaskRed = false;

		public bool IsMaskEnabled
		{
			get { return this.MaskTexture != null; }
		}

		public bool IsLayoutEnabled
		{
			get { return this.LayoutTexture != null; }
		}

	}
}
