/*
 * Creates a fixed-size structured buffer that shaders can both read and write, registered with a
 * ResourceTracker. Binding it for both ShaderResource and UnorderedAccess is what allows
 * AcquireReadView and AcquireWriteView to be used on the same buffer; GpuArray relies on this when
 * it creates one of each. The implicit conversion to Buffer lets the extension methods pass it to
 * the view constructors.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class WriteableStructuredBuffer : IDisposable
    {
        private Buffer buffer;
        /// <summary>
        /// Kept so callers can read the stride back through ElementSize; the other structured
        /// buffer classes do not expose it.
        /// </summary>
        private int elementSize;
        private int elementCount;
        private ResourceTracker resourceTracker;

        public int ElementSize
        {
            get
            {
                return this.elementSize;
            }
        }

        public int ElementCount
        {
            get
            {
                return this.elementCount;
            }
        }

        internal ResourceTracker ResourceTracker
        {
            get
            {
                return this.resourceTracker;
            }
        }

        /// <summary>
        /// Both sizes must be positive. The byte size is their product; for example, 8-byte
        /// elements times 4096 gives 32768 bytes.
        /// </summary>
        public WriteableStructuredBuffer(Device device, ResourceTracker resourceTracker, int elementSize, int elementCount)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (elementSize <= 0)
            {
                throw new ArgumentOutOfRangeException("elementSize", "must be greater than 0");
            }

            if (elementCount <= 0)
            {
                throw new ArgumentOutOfRangeException("elementCount", "must be greater than 0");
            }

            // Default usage with no CPU access keeps updates on the GPU. The UnorderedAccess flag
            // is what StructuredBufferWriteView needs.
            BufferDescription description = new BufferDescription()
            {
                BindFlags = BindFlags.ShaderResource | BindFlags.UnorderedAccess,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.BufferStructured,
                SizeInBytes = elementSize * elementCount,
                StructureByteStride = elementSize,
                Usage = ResourceUsage.Default
            };

            this.resourceTracker = resourceTracker;
            this.buffer = new Buffer(device, description);
            this.elementSize = elementSize;
            this.elementCount = elementCount;

            // Registered only after the Buffer constructor has succeeded; Dispose unregisters the
            // same object before releasing it.
            this.resourceTracker.Register(this.buffer);
        }

        public void Dispose()
        {
            this.resourceTracker.UnRegister(this.buffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.buffer);
        }

        public static implicit operator Buffer(WriteableStructuredBuffer structuredBuffer)
        {
            return structuredBuffer.buffer;
        }
    }
}
