/*
 * Save settings: target format, a mip-chain setting, JPEG quality and BC7 quality mode.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Texture
{
    [ComVisible(false)] // not visible to COM components
    public struct img_save_options
    {
        public ImageFormat format;
        public int generateMipChain;
        public float jpegQuality;
        public BC7Mode bc7quality;
    }
}
