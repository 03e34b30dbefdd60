
/*
 * Seven named presets for the alpha part of a blend operation, with Replace first and so the zero
 * default.
 */
namespace SeldaVik.Core.Graphics
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum BlendAlphaOperationPreset
    {
        Replace,
        Normal,
        Additive,
        Multiply,
        Premultiplied,
        ConstantFactor,
        TargetFactor
    }
}
