/*
 * Address mode for out-of-range texture coordinates: wrap, clamp, mirror or black border.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Graphics
{
    [ComVisible(false)]
    public enum SamplerClampPreset
    {
        Wrap,
        Clamp,
        Mirror,
        BlackBorder
    }
}
