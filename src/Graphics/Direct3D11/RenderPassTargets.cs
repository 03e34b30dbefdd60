/*
 * Eight raw render target handles, rt0 to rt7. As IntPtrs they take 64 bytes in a 64-bit process
 * and 32 bytes in a 32-bit one.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public struct RenderPassTargets {
        public IntPtr rt0;
        public IntPtr rt1;
        public IntPtr rt2;
        public IntPtr rt3;
        public IntPtr rt4;
        public IntPtr rt5;
        public IntPtr rt6;
        public IntPtr rt7;
    }
    
}
