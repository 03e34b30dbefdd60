/*
 * Describes geometry for native drawing: a topology, up to eight vertex buffers with their
 * strides, and an index buffer pointer with a format switch. The buffer pointers and strides are
 * kept as two fixed blocks of eight fields each. SetVertexBuffer writes the same slot in both
 * blocks through a pointer.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11.LowLevel
{
    [ComVisible(false)]
    public struct GeometryView
    {
        public PrimitiveTopology Topology;
        public Int32 VertexBufferCount;
        public VertexBufferPointers VertexBuffers;
        public VertexBufferStrides Strides;
        public IntPtr IndexBuffer;
        public Int32 Index_Small_Format;

        /// <summary>
        /// Sets the native buffer pointer and stride of vertex buffer slot index, 0 to 7.
        /// </summary>
        public unsafe void SetVertexBuffer(int index, IntPtr buffer, int stride)
        {
            // Both blocks have exactly eight fields, so an index outside 0 to 7 would write past
            // them.
            if (index < 0 || index >= 8)
                throw new ArgumentOutOfRangeException("index");

            // Treats the eight sequential IntPtr fields as an array, so index 3 writes vb3. Fixing
            // the field keeps it in place while the write goes through the pointer.
            fixed (VertexBufferPointers* buffers = &this.VertexBuffers)
                ((IntPtr*)buffers)[index] = buffer;
            fixed (VertexBufferStrides* strides = &this.Strides)
                ((int*)strides)[index] = stride;
        }
    }
    
}
