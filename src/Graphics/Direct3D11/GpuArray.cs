/*
 * Wraps a writeable structured buffer of T elements together with one read view and one write
 * view, all created in the constructor from a GpuArrayDescription. Shaders read through ReadView
 * and write through WriteView. CopyCounter writes into a raw buffer at a given location the
 * element count this array reports, which the description's CounterKind decides.
 */
using System;
using SeldaVik.Core;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class GpuArray<T> : IDisposable
    where T : struct
    {
        /// <summary>
        /// Holds the sizes and counter options. Fields of it are passed by ref to
        /// graphicsContext.Write in CopyCounter.
        /// </summary>
        private GpuArrayDescription description;
        private WriteableStructuredBuffer buffer;
        private StructuredBufferReadView readView;
        private StructuredBufferWriteView writeView;

        public StructuredBufferReadView ReadView
        {
            get
            {
                return this.readView;
            }
        }

        public StructuredBufferWriteView WriteView
        {
            get
            {
                return this.writeView;
            }
        }

        public GpuArrayDescription Description
        {
            get
            {
                return this.description;
            }
        }

        /// <summary>
        /// The buffer is sized to MaxElementCount elements of T. Both views cover the whole buffer,
        /// and the write view uses the description's WriteViewOption.
        /// </summary>
        public GpuArray(Direct3D11GraphicsDevice graphiceDevice, GpuArrayDescription description)
        {
            this.description = description;

            this.buffer = graphiceDevice.ResourceFactory.CreateWriteableStructuredBuffer<T>(description.MaxElementCount);
            this.readView = this.buffer.AcquireReadView();
            this.writeView = this.buffer.AcquireWriteView(description.WriteViewOption);
        }

        /// <summary>
        /// The three checks are exclusive. ElementCount writes MaxElementCount, FixedValue writes
        /// the description's ElementCount, and Uav copies the hidden counter of the write view on
        /// the GPU. Any other kind writes nothing.
        /// </summary>
        public void CopyCounter(Direct3D11GraphicsContext graphicsContext, WriteableRawBuffer destBuffer, int location)
        {
            if (this.description.CounterKind == GpuArrayCounterKind.ElementCount)
            {
                graphicsContext.Write(destBuffer, ref this.description.MaxElementCount, location);
            }

            if (this.description.CounterKind == GpuArrayCounterKind.FixedValue)
            {
                graphicsContext.Write(destBuffer, ref this.description.ElementCount, location);
            }

            if (this.description.CounterKind == GpuArrayCounterKind.Uav)
            {
                graphicsContext.CopyStructureCount(this.writeView, destBuffer, location);
            }
        }

        /// <summary>
        /// Releases the buffer and both views through SafeDispose.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.buffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.readView);
            SeldaVik.Core.Utilities.SafeDispose(ref this.writeView);
        }
    }
}
