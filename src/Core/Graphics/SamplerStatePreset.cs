using System.Runtime.InteropServices;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Specifies the type of sampler state configures the sampler stage.
    /// </summary>
    [ComVisible(false)]
    public enum SamplerStatePreset
    {
        /// <summary>
        /// [<see cref="SamplerFilterPreset.Linear"/>] [<see cref="SamplerClampPreset.Wrap"/>]
        /// Use linear interpolation for minification, magnification, and mip-level sampling (this is a trilinear filter)
        /// and repeat the texture if the texture coordinates go beyond the [0.0, 1.0] range.
        /// </summary>
        LinearWrap,

        /// <summary>
        /// [<see cref="SamplerFilterPreset.Linear"/>] [<see cref="SamplerClampPreset.Clamp"/>]
        /// Use linear interpolation for minification, magnification, and mip-level sampling (this is a trilinear filter)
        /// and clamp the texture if the texture coordinates go beyond the [0.0, 1.0] range.
        /// </summary>
        LinearClamp,

        /// <summary>
        /// [<see cref="SamplerFilterPreset.Linear"/>] [<see cref="SamplerClampPreset.Mirror"/>]
        /// Use linear interpolation for minification, magnification, and mip-level sampling (this is a trilinear filter)
        /// and mirror the texture if the texture coordinates go beyond the [0.0, 1.0] range.
        /// </summary>
        LinearMirror,

        /// <summary>
        /// [<see cref="SamplerFilterPreset.Linear"/>] [<see cref="SamplerClampPreset.BlackBorder"/>]
        /// Use linear interpolation for minification, magnification, and mip-level sampling (this is a trilinear filter)
        /// and border the texture with a black color if the texture coordinates go beyond the [0.0, 1.0] range.
        /// </summary>
        LinearBlackBorder,

        /// <summary>
        /// [<see cref="SamplerFilterPreset.Point"/>] [<see cref="SamplerClampPreset.Wrap"/>]
        /// Use point sampling for minification, magnification, and mip-level sampling and repeat the texture if the
        /// texture coordinates go beyond the [0.0, 1.0] range.
        /// </summary>
        PointWrap,

        /// <summary>
        /// [<see cref="SamplerFilterPreset.Point"/>] [<see cref="SamplerClampPreset.Clamp"/>]
        /// Use point sampling for minification, magnification, and mip-level sampling and clamp the texture if
        /// the texture coordinates go beyond the [0.0, 1.0] range.
        /// </summary>
        PointClamp,

        /// <summary>
        /// [<see cref="SamplerFilterPreset.Point"/>] [<see cref="SamplerClampPreset.Mirror"/>]
        /// Use point sampling for minification, magnification, and mip-level sampling and mirror the texture
        /// if the texture coordinates go beyond the [0.0, 1.0] range.
        /// </summary>
        PointMirror,

        /// <summary>
        /// [<see cref="SamplerFilterPreset.Point"/>] [<see cref="SamplerClampPreset.BlackBorder"/>]
        /// Use point sampling for minification, magnification, and mip-level sampling and border the texture
        /// with a black color if the texture coordinates go beyond the [0.0, 1.0] range.
        /// </summary>
        PointBlackBorder,

        /// <summary>
        /// [<see cref="SamplerFilterPreset.Anisotropic"/>] [<see cref="SamplerClampPreset.Wrap"/>]
        /// Use anisotropic interpolation for minification, magnification, and mip-level sampling and
        /// repeat the texture if the texture coordinates go beyond the [0.0, 1.0] range.
        /// </summary>
        AnisotropicWrap,

        /// <summary>
        /// [<see cref="SamplerFilterPreset.Anisotropic"/>] [<see cref="SamplerClampPreset.Clamp"/>]
        /// Use anisotropic interpolation for minification, magnification, and mip-level sampling and
        /// clamp the texture if the texture coordinates go beyond the [0.0, 1.0] range.
        /// </summary>
        AnisotropicClamp,

        /// <summary>
        /// [<see cref="SamplerFilterPreset.Anisotropic"/>] [<see cref="SamplerClampPreset.Mirror"/>]
        /// Use anisotropic interpolation for minification, magnification, and mip-level sampling and
        /// mirror the texture if the texture coordinates go beyond the [0.0, 1.0] range.
        /// </summary>
        AnisotropicMirror,

        /// <summary>
        /// [<see cref="SamplerFilterPreset.Anisotropic"/>] [<see cref="SamplerClampPreset.BlackBorder"/>]
        /// Use anisotropic interpolation for minification, magnification, and mip-level sampling and
        /// border the texture with a black color if the texture coordinates go beyond the [0.0, 1.0] range.
        /// </summary>
        AnisotropicBlackBorder,

        /// <summary>
        /// Sampler for point sampling shadows.
        /// </summary>
        PointShadowSampler,

        /// <summary>
        /// Sampler for comparison shadowmap sampling.
        /// </summary>
        PointComparisonShadowSampler,

        /// <summary>
        /// The values here carry no explicit numbers. The first twelve run in blocks of four per
        /// filter, in the SamplerClampPreset order Wrap, Clamp, Mirror, BlackBorder. So LinearWrap
        /// is 0, PointWrap is 4 and AnisotropicWrap is 8. Those match the SamplerFilterPreset
        /// values 0, 4 and 8, so filter plus clamp ordinal gives the preset: Point plus Mirror is 4
        /// + 2 = 6, PointMirror. Inserting a member anywhere before this point shifts the ordinals
        /// and breaks that mapping. It also changes any value stored as a number. The two samplers
        /// below join the shadow samplers, with no filter or clamp pair behind them.
        /// </summary>
        LinearComparisonShadowSampler,

        /// <summary>
        /// Last value; append new presets after it so the existing ordinals stay as they are.
        /// </summary>
        LinearBorderInfinite
    }
}
