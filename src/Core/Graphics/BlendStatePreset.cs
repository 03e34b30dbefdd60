/*
 * Thirteen named whole blend-state presets, with NoBlending as the zero default. Values follow
 * declaration order, so inserting an entry renumbers every later one.
 */
namespace SeldaVik.Core.Graphics
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum BlendStatePreset
    {
        NoBlending,
        Normal,
        Additive,
        PremultipliedAlpha,
        AdditiveAlpha,
        Multiply,
        TargetAlphaBlend,
        ConstantAlphaBlend,
        ReplaceAlpha,
        Keep,
        ReplaceColorKeepAlpha,
        MultiplyColorAndAlpha,
        NormalBlendKeepAlpha
    }
}
