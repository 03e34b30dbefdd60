/*
 * Describes an image's width, height, depth, array size, mip count, flags, DXGI pixel format and
 * resource dimension; the sizes are 64-bit longs and the flags are ints.
 */
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Texture
{
    [ComVisible(false)] // not visible to COM components
    public struct ImageMetadata
    {
        public long Width;
        public long Height;
        public long Depth;
        public long ArraySize;
        public long MipLevels;
        public int MiscFlags;
        public int MiscFlags2;
        public Format Format;
        public ResourceDimension Dimension;
    };
}
