/*
 * Overlays three native pointers at byte offsets 16, 24 and 32 of a native buffer record. The
 * first 16 bytes are left unmapped.
 */
using System;
using System.Runtime.InteropServices;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    [StructLayout(LayoutKind.Explicit)]
    public struct DxBuffer
    {
        [FieldOffset(16)]
        public IntPtr SrvPointer;
        [FieldOffset(24)]
        public IntPtr UavPointer;
        [FieldOffset(32)]
        public IntPtr BufferPointer;
    }
}
