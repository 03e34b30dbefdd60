/*
 * Maps a single native pointer at byte offset 40 and leaves the preceding bytes unread. With
 * 8-byte pointers, the struct spans 48 bytes.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    [StructLayout(LayoutKind.Explicit)]
    public struct NvBuffer
    {
        [FieldOffset(40)]
        public IntPtr ResourcePointer;

    }
}
