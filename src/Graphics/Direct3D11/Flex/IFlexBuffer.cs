/*
 * Exposes only a buffer's native pointer to the code that needs it.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public interface IFlexBuffer
    {
        IntPtr NativePointer { get; }
    }
}
