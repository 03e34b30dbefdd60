/*
 * Stencil shader view formats. d32 and d16 both hold 0, so as values the two compare equal.
 */
namespace SeldaVik.Graphics.Direct3D11 {
    public enum StencilShaderViewFormat {
        d32 = 0,
        d24s8 = 47,
        d16 = 0,
        d32s8 = 22,
    }
}
