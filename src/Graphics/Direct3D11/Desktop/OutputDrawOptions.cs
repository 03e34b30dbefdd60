/*
 * Per-draw output settings: blackout, clear colour, luminance, whether to clear when no texture is
 * given, and whether to preserve the aspect ratio.
 */
using SharpDX;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Desktop {
    public struct OutputDrawOptions {
        public bool Blackout;
        public Color4 ClearColor;
        public float Luminance;
        public bool ClearIfNullTexture;
        public bool PreserveAspectRatio;
    }
}
