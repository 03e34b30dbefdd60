/*
 * Selects the first mask texture, the second, or a mix of both. FirstOnly is value 0.
 */
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Compositing {
    public enum MaskBlendTextureOption {
        FirstOnly, SecondOnly, Mix
    }
}
