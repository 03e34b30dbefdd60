using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Texture
{
    /// <summary>
    /// Options used when loading an image.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public struct img_load_options
    {
        public int mipLevels;
    }

}
