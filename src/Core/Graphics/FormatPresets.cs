/*
 * Four format presets: a standard RGBA and three floating-point layouts.
 */
namespace SeldaVik.Core.Graphics
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum FormatPresets
    {
        StandardRGBA,
        Float32RGBA,
        Float32RG,
        Float16RG
    }
}
