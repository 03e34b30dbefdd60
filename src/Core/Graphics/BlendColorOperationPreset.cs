/*
 * Eight named presets for the color part of a blend operation. Replace comes first, so it is the
 * zero default.
 */
namespace SeldaVik.Core.Graphics
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum BlendColorOperationPreset
    {
        Replace,
        Normal,
        Additive,
        AdditiveAlpha,
        Multiply,
        PremultipliedAlpha,
        ConstantFactor,
        TargetFactor
    }
}
