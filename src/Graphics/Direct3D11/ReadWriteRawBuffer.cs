/*
 * Owns a writeable raw buffer together with one read view and one write view acquired from it at
 * construction, and disposes all three together.
 */
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// A raw buffer which can be read and written in a shader
    /// </summary>
    [ComVisible(false)]
    public sealed class ReadWriteRawBuffer : IDisposable
    {
        private WriteableRawBuffer rawBuffer;
        private RawBufferReadView readview;
        private RawBufferWriteView writeView;

        public WriteableRawBuffer Buffer { get { return this.rawBuffer; } }
        public RawBufferReadView ReadView { get { return this.readview; } }
        public RawBufferWriteView WriteView { get { return this.writeView; } }


        /// <summary>
        /// Takes over rawBuffer, which is released when this object is disposed.
        /// </summary>
        public ReadWriteRawBuffer(WriteableRawBuffer rawBuffer)
        {
            this.rawBuffer = rawBuffer;
            this.readview = rawBuffer.AcquireReadView();
            this.writeView = rawBuffer.AcquireWriteView();
        }
        public void Dispose()
        {
            this.rawBuffer.Dispose();
            this.readview.Dispose();
            this.writeView.Dispose();
        }
    }
}
