/*
 * Plain data for an advanced blend pass, with public fields and no behavior. The constructor sets
 * the texture, mask and overlay blend modes to Normal, both mask channels to Luminance, and Alpha,
 * AlphaMask and AlphaOverlay to zero. The bool fields and MaskBlend keep their type defaults.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
	[ComVisible(false)]
	public class AdvancedBlenderProperties
	{
		public ColorBlendMode TextureBlendMode;
		public ColorBlendMode MaskBlendMode;
		public bool SwapInputOrder;
		public float Alpha;
		public float AlphaMask;
		public MaskBlendTextureOption MaskBlend;
		public bool UseMask;
		public MaskChannelOption Mask1Channel;
		public MaskChannelOption Mask2Channel;
		public bool SwapMaskOrder;
		public bool UseOverlay;
		public float AlphaOverlay;
		public ColorBlendMode OverlayBlendMode;
		public bool UseFrame;

		public AdvancedBlenderProperties()
		{
			TextureBlendMode = ColorBlendMode.Normal;
			MaskBlendMode = ColorBlendMode.Normal;
			OverlayBlendMode = ColorBlendMode.Normal;
			Alpha = 0.0f;
			AlphaMask = 0.0f;
			UseMask = false;
			Mask1Channel = MaskChannelOption.Luminance;
			Mask2Channel = MaskChannelOption.Luminance;
			AlphaOverlay = 0.0f;
		}
	}
}
