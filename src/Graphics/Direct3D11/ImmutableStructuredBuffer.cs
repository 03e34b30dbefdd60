/*
 * Creates a structured buffer whose contents are fixed at creation from caller-supplied data and
 * can afterwards only be read by shaders. It registers the buffer with a ResourceTracker for its
 * lifetime. CreateFromArray turns a managed array into the pointer the constructor needs, and the
 * implicit conversion to Buffer lets the AcquireReadView extensions build views over it.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class ImmutableStructuredBuffer : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        private Buffer buffer;

        internal ResourceTracker ResourceTracker
        {
            get
            {
                return this.resourceTracker;
            }
        }

        /// <summary>
        /// initialData must point to at least elementSize times elementCount readable bytes. An
        /// immutable resource cannot be written after creation, so a zero pointer is rejected
        /// instead of producing an empty buffer.
        /// </summary>
        public ImmutableStructuredBuffer(Device device, ResourceTracker resourceTracker, IntPtr initialData, int elementSize, int elementCount)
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

            if (initialData == IntPtr.Zero)
            {
                throw new ArgumentException("initialData", "Data must be provided for immutable resources");
            }

            // Immutable usage with no CPU access means the data passed at creation is the buffer's
            // content for its whole lifetime.
            BufferDescription description = new BufferDescription()
            {
                BindFlags = BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.BufferStructured,
                SizeInBytes = elementSize * elementCount,
                StructureByteStride = elementSize,
                Usage = ResourceUsage.Immutable
            };

            this.resourceTracker = resourceTracker;

            // Direct3D copies the initial data while creating the buffer, so the caller's memory
            // is only needed for the duration of this call.
            this.buffer = new Buffer(device, initialData, description);

            this.resourceTracker.Register(this.buffer);
        }

        /// <summary>
        /// elementCount may be smaller than the array, in which case only the leading elements are
        /// uploaded. For example, 10 elements of a 16-byte struct with elementCount 4 give a
        /// 64-byte buffer holding the first four.
        /// </summary>
        public static ImmutableStructuredBuffer CreateFromArray<T>(Device device, ResourceTracker resourceTracker, T[] initial, int elementCount)
        where T : struct
        { 
            if (initial == null)
            {
                throw new ArgumentNullException("initial");
            }

            if (elementCount > initial.Length)
            {
                throw new ArgumentException("elementCount", "Must be less or equal than initial buffer length");
            }

            // The buffer is created inside the using block so that the stream's DataPointer stays
            // valid while the constructor reads it. The stream is then disposed once the buffer
            // exists.
            using (DataStream stream = DataStream.Create(initial, true, true))
            {
                return new ImmutableStructuredBuffer(device, resourceTracker, stream.DataPointer, Utilities.SizeOf<T>(), elementCount);
            }
        }

        /// <summary>
        /// Unregisters the buffer before disposing it.
        /// </summary>
        public void Dispose()
        {
            this.resourceTracker.UnRegister(this.buffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.buffer);
        }

        public static implicit operator Buffer(ImmutableStructuredBuffer structuredBuffer)
        {
            return structuredBuffer.buffer;
        }
    }
}
