/*
 * Holds an opaque native buffer handle as its own distinct type.
 */
using System;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    public struct FlexBuffer
    {
        public IntPtr Handle;
    }
}
