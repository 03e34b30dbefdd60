
/*
 * Twelve depth-stencil presets: disabled, less-equal and greater-equal depth in read-write or
 * read-only form, write-only, stencil replace, equal and not-equal, and write-once. Disabled is
 * the zero default.
 */
namespace SeldaVik.Core.Graphics
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum DepthStencilStatePreset
    {
        Disabled,
        LessEqualReadWrite,
        LessEqualReadOnly,
        GreaterEqualReadWrite,
        GreaterEqualReadOnly,
        WriteOnly,
        LessEqualReadWriteStencilReplace,
        GreaterEqualReadWriteStencilReplace,
        NoDepthStencilNotEqual,
        NoDepthStencilEqual,
        EqualReadOnly,
        StencilWriteOnce
    }
}
