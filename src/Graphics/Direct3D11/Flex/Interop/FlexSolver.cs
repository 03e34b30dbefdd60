/*
 * Holds an opaque native solver handle in a sequential-layout struct.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct FlexSolver
    {
        public IntPtr Handle;
    }
}
