using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Texture
{
    /// <summary>
    /// Compression mode choice for BC7 encoding.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum BC7Mode
    {
        Default,
        Quick,
        AllModes,
    }
}
