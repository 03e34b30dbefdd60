/*
 * Image options: file format and quality, plus DDS settings such as the DXGI format, compression,
 * block type, dithering and BC7 mode.
 */
using SharpDX.DXGI;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Texture
{
    [ComVisible(false)] // not visible to COM components
    public struct ImageOptions
    {
        public ImageFormat Format;
        public float Quality;

        public Format DxgiFormat;
        public int CompressDDS;
        public DdsBlockType BlockType;
        public int Dither;
        public BC7Mode BC7Mode;
    }
}
