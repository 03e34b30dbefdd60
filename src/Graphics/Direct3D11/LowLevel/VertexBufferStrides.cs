/*
 * Eight int strides in sequence. GeometryView.SetVertexBuffer indexes them as an int array, so
 * field vbN is slot N.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.LowLevel
{
    [ComVisible(false)]
    public struct VertexBufferStrides
    {
        public int vb0;
        public int vb1;
        public int vb2;
        public int vb3;
        public int vb4;
        public int vb5;
        public int vb6;
        public int vb7;
    }
}
