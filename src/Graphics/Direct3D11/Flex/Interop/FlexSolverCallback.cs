/*
 * Sequential pair of native pointers, mUserData followed by pPtr, in that field order.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct FlexSolverCallback
    {
        public IntPtr mUserData;
        public IntPtr pPtr;

    }
}
