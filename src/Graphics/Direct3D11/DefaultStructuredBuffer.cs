/*
 * Creates a fixed-size structured buffer that only the GPU reads and writes, registers it with a
 * ResourceTracker when it is created, and unregisters it on disposal. Default usage with no CPU
 * access flags means the CPU cannot map it, so its contents come from GPU-side updates or copies.
 * The implicit conversion to Buffer lets an instance be passed wherever a SharpDX Buffer is
 * expected, which is how the AcquireReadView extension builds a StructuredBufferReadView from it.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class DefaultStructuredBuffer : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        private Buffer buffer;
        private int elementCount;

        public int ElementCount
        {
            get
            {
                return this.elementCount;
            }
        }

        public IntPtr NativePointer
        {
            get
            {
                return this.buffer.NativePointer;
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
        /// Both sizes must be positive. The byte size is their product and the stride is the
        /// element size, so a 16-byte element with 256 elements gives a 4096-byte buffer with a
        /// 16-byte stride.
        /// </summary>
        public DefaultStructuredBuffer(Device device, ResourceTracker resourceTracker, int elementSize, int elementCount)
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

            // BufferStructured together with a StructureByteStride equal to elementSize is what
            // lets shaders index the buffer per element.
            BufferDescription description = new BufferDescription()
            {
                BindFlags = BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.BufferStructured,
                SizeInBytes = elementSize * elementCount,
                StructureByteStride = elementSize,
                Usage = ResourceUsage.Default
            };

            this.resourceTracker = resourceTracker;
            this.elementCount = elementCount;

            this.buffer = new Buffer(device, description);

            // Registration runs only after the Buffer constructor has succeeded, so a failed
            // allocation leaves nothing in the tracker. resourceTracker must be non-null because
            // it is dereferenced here.
            this.resourceTracker.Register(this.buffer);
        }

        /// <summary>
        /// Takes the element size from T's marshalled layout, so the stride always matches T; for
        /// example, a struct of four floats gives 16.
        /// </summary>
        public static DefaultStructuredBuffer Create<T>(Device device, ResourceTracker resourceTracker, int elementCount)
        where T : struct
        {
            return new DefaultStructuredBuffer(device, resourceTracker, Utilities.SizeOf<T>(), elementCount);
        }

        /// <summary>
        /// Unregisters before disposing so that the tracker receives the same native buffer it was
        /// given in the constructor.
        /// </summary>
        public void Dispose()
        {
            this.resourceTracker.UnRegister(this.buffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.buffer);
        }

        public static implicit operator Buffer(DefaultStructuredBuffer structuredBuffer)
        {
            return structuredBuffer.buffer;
        }
    }
}
