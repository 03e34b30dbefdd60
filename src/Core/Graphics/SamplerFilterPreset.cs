using System.Runtime.InteropServices;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Specifies the filter to use for sampling between pixels.
    /// </summary>
    [ComVisible(false)]
    public enum SamplerFilterPreset
    {
        /// <summary>
        /// Bi-linear interpolation is used for both minification and magnification.
        /// </summary>
        Linear = 0x00,

        /// <summary>
        /// Point sampling is used for minification, magnification, and mip level sampling.
        /// </summary>
        Point = 0x04,

        /// <summary>
        /// Anistropic interpolation is used for minification, magnification, and mip level
        /// sampling. This is ignored by the comparison sample functions.
        /// </summary>
        Anisotropic = 0x08,
    }
}
