/*
 * Bundles a read view and a write view of one structured buffer so that a shader can both read and
 * write it. Only the views are held and disposed, not the buffer they came from.
 */
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// A structured buffer which can be read and written in a shader
    /// </summary>
    [ComVisible(false)]
    public sealed class ReadWriteStructuredBuffer : IDisposable
    {
        private StructuredBufferReadView readview;
        private StructuredBufferWriteView writeView;

        public StructuredBufferReadView ReadView { get { return this.readview; } }
        public StructuredBufferWriteView WriteView { get { return this.writeView; } }


        public ReadWriteStructuredBuffer(StructuredBufferReadView readview, StructuredBufferWriteView writeView)
        {
            this.readview = readview;
            this.writeView = writeView;
        }
        /// <summary>
        /// The buffer is not stored, so disposing the result releases only the two views;
        /// writeViewOption falls back to Default.
        /// </summary>
        public static ReadWriteStructuredBuffer FromBuffer(WriteableStructuredBuffer buffer, StructuredBufferWriteViewOption writeViewOption = StructuredBufferWriteViewOption.Default)
        {
            return new ReadWriteStructuredBuffer(buffer.AcquireReadView(), buffer.AcquireWriteView(writeViewOption));
        }
        public void Dispose()
        {
            this.readview.Dispose();
            this.writeView.Dispose();
        }
    }

}
