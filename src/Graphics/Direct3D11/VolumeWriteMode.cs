/*
 * Ways a volume is written: as a render target, by compute, or both. RenderTarget is value 0.
 */
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public enum VolumeWriteMode {
        RenderTarget, Compute, Both
    }
}
