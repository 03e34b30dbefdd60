/*
 * One clear colour per render target, rt0 to rt7, matching the eight targets of RenderPassTargets
 * and the eight bits of RenderPassClearMask.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public struct RenderPassClearColor {
        public Color4 rt0;
        public Color4 rt1;
        public Color4 rt2;
        public Color4 rt3;
        public Color4 rt4;
        public Color4 rt5;
        public Color4 rt6;
        public Color4 rt7;

    }
    
}
