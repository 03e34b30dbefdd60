/*
 * Image file formats; the common formats are numbered 1 to 6, while DDS and TGA start at 128.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Texture
{
    [ComVisible(false)] // not visible to COM components
    public enum ImageFormat
    {
        Bmp = 1,
        Jpeg = 2,
        Png = 3,
        Tiff = 4,
        Gif = 5,
        Hdp = 6,

        Dds = 128,
        Tga = 129,
    }
}
