using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    /// <summary>
    /// Anisotropy and smoothing inputs for fluid surface rendering.
    /// </summary>
    [Metadata("flt.library.graphics.direct3d11.flex.fluidrendersettings", "FluidRenderSettings", "Flex", SubCategory = "", Author = "daldetro", Help = "")]
    [Join]
    public struct FluidRenderSettings
    {

        /// <summary>
        /// the radius of the particles is multiplied by scale to obtain the radius of the anisotropy ellipsoids
        /// </summary>
        [Default(1.0f)]
        public float anisotropyScale;

        /// <summary>
        /// specifies the minimum anisotropy scale, axes of the ellipsoids won't be smaller than this. This is used to guarantee a minimum effective particle size.
        /// </summary>
        [Default(0.0f)]
        public float anisotropyMin;

        /// <summary>
        /// clamps the anisotropy axes to this value. This is used to prevent extremely thin and long shapes.
        /// </summary>
        [Default(1.0f)]
        public float anisotropyMax;

        /// <summary>
        /// Particles are smoothed by this amount. This is a 0-1 multiplier that scales anisotropyMax:  0 = no smoothing,  1 = maximum smoothing.
        /// </summary>
        [Default(0.0f)]
        public float smoothing;
    }
}
