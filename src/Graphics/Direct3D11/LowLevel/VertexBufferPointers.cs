/*
 * Eight pointer fields laid out back to back. GeometryView.SetVertexBuffer indexes them as an
 * IntPtr array, so field vbN is slot N.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.LowLevel
{
    [ComVisible(false)]
    public struct VertexBufferPointers
    {
        public IntPtr vb0;
        public IntPtr vb1;
        public IntPtr vb2;
        public IntPtr vb3;
        public IntPtr vb4;
        public IntPtr vb5;
        public IntPtr vb6;
        public IntPtr vb7;
    }
    
}
