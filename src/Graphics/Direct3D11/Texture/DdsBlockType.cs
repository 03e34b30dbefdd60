using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Texture
{
    /// <summary>
    /// The values are character codes. Each block type has its own value, so they can be told
    /// apart by value.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum DdsBlockType
    {
        BC1 = 'G',
        BC2 = 'J',
        BC3 = 'M',
        BC4U = 'P',
        BC4S = 'Q',
        BC5U = 'S',
        BC5S = 'T',
        BC7 = 'b',
        BC6S = '`',
        BC6U = '_'
    }
}
