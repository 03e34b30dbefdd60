/*
 * Creates a fixed-size structured buffer that shaders read and the CPU writes, and keeps it
 * registered with a ResourceTracker for its lifetime. Dynamic usage with CPU write access is the
 * Direct3D 11 setup for buffers refilled from the CPU by mapping. Such a buffer cannot be bound
 * for unordered access, so StructuredBufferExtensionMethods offers only read views for it. The
 * implicit conversion to Buffer lets those extensions and any API that takes a Buffer accept an
 * instance directly.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class DynamicStructuredBuffer : IDisposable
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
        /// Both sizes must be positive. SizeInBytes is elementSize times elementCount; for example,
        /// 32-byte elements times 100 gives 3200 bytes.
        /// </summary>
        public DynamicStructuredBuffer(Device device, ResourceTracker resourceTracker, int elementSize, int elementCount)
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

            // CpuAccessFlags.Write paired with ResourceUsage.Dynamic is what lets the CPU map this
            // buffer for writing, unlike DefaultStructuredBuffer, which sets no CPU access.
            BufferDescription description = new BufferDescription()
            {
                BindFlags = BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.Write,
                OptionFlags = ResourceOptionFlags.BufferStructured,
                SizeInBytes = elementSize * elementCount,
                StructureByteStride = elementSize,
                Usage = ResourceUsage.Dynamic
            };

            this.resourceTracker = resourceTracker;
            this.elementCount = elementCount;

            this.buffer = new Buffer(device, description);

            // The buffer is registered only after creation has succeeded; Dispose must hand the
            // same buffer back to UnRegister.
            this.resourceTracker.Register(this.buffer);
        }

        /// <summary>
        /// The stride comes from Utilities.SizeOf&lt;T&gt;, so the element size always follows T's
        /// marshalled layout.
        /// </summary>
        public static DynamicStructuredBuffer Create<T>(Device device, ResourceTracker resourceTracker, int elementCount)
        where T : struct
        {
            return new DynamicStructuredBuffer(device, resourceTracker, Utilities.SizeOf<T>(), elementCount);
        }

        /// <summary>
        /// Unregisters first, while the field still refers to the registered buffer, and then
        /// disposes it through SafeDispose.
        /// </summary>
        public void Dispose()
        {
            this.resourceTracker.UnRegister(this.buffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.buffer);
        }

        public static implicit operator Buffer(DynamicStructuredBuffer structuredBuffer)
        {
            return structuredBuffer.buffer;
        }
    }
}
