/*
 * Byte mask with one bit per render target, from Target0 = 1 to Target7 = 128. For example,
 * Target0 | Target2 gives 5.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public enum RenderPassClearMask : byte {
        None = 0,
        Target0 = 1,
        Target1 = 2,
        Target2 = 4,
        Target3 = 8,
        Target4 = 16,
        Target5 = 32,
        Target6 = 64,
        Target7 = 128,
    }
}
