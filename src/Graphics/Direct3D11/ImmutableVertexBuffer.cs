/*
 * Creates a vertex buffer filled once from caller data that can optionally also be read by shaders
 * as a raw buffer. The buffer is registered with a ResourceTracker. When raw access is requested,
 * a RawBufferReadView is created over it and handed out through the VertexBufferReadView
 * conversion. Dispose undoes both, releasing the view before the buffer.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class ImmutableVertexBuffer : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        private Buffer buffer;
        /// <summary>
        /// Stays null unless allowRawViewAccess was true. In that case ShaderReadView in the
        /// converted VertexBufferReadView is also null.
        /// </summary>
        private RawBufferReadView view;
        private int vertexSize;
        private int vertexCount;

        /// <summary>
        /// Sizes must be positive and initialData non-zero, because immutable contents can only be
        /// supplied at creation.
        /// </summary>
        public ImmutableVertexBuffer(Device device, ResourceTracker resourceTracker, IntPtr initialData, int vertexSize, int vertexCount, bool allowRawViewAccess)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (vertexSize <= 0)
            {
                throw new ArgumentOutOfRangeException("elementSize", "must be greater than 0");
            }

            if (vertexCount <= 0)
            {
                throw new ArgumentOutOfRangeException("elementCount", "must be greater than 0");
            }

            if (initialData == IntPtr.Zero)
            {
                throw new ArgumentException("initialData", "Data must be provided for immutable resources");
            }

            this.resourceTracker = resourceTracker;

            // The byte size is vertexSize times vertexCount; for example, a 32-byte vertex times
            // 500 gives 16000 bytes.
            BufferDescription description = new BufferDescription()
            {
                BindFlags = SharpDX.Direct3D11.BindFlags.VertexBuffer,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = vertexSize * vertexCount,
                StructureByteStride = vertexSize,
                Usage = ResourceUsage.Immutable
            };

            // Raw views require both the ShaderResource bind flag and the BufferAllowRawViews
            // option, so the two are added together; without them the RawBufferReadView below
            // could not be created.
            if (allowRawViewAccess)
            { 
                description.BindFlags |= BindFlags.ShaderResource;
                description.OptionFlags |= ResourceOptionFlags.BufferAllowRawViews;
            }

            this.vertexCount = vertexCount;
            this.vertexSize = vertexSize;
            this.buffer = new Buffer(device, initialData, description);

            // The buffer is registered before the raw view is built, so the tracker already knows
            // the buffer when the view's constructor receives the same tracker.
            this.resourceTracker.Register(this.buffer);

            if (allowRawViewAccess)
            {
                this.view = new RawBufferReadView(this.buffer, this.resourceTracker);
            }
        }

        /// <summary>
        /// The view is released before the buffer it reads from.
        /// </summary>
        public void Dispose()
        {
            this.resourceTracker.UnRegister(this.buffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.view);
            SeldaVik.Core.Utilities.SafeDispose(ref this.buffer);
        }

        public static implicit operator Buffer(ImmutableVertexBuffer vertexBuffer)
        {
            return vertexBuffer.buffer;
        }

        /// <summary>
        /// The view always starts at vertex 0 with the CPU-known vertex count, and carries the
        /// optional raw shader view alongside the buffer.
        /// </summary>
        public static implicit operator VertexBufferReadView(ImmutableVertexBuffer vertexBuffer)
        {
            return new VertexBufferReadView
            {
                Buffer = vertexBuffer.buffer,
                FirstVertexLocation = 0,
                VertexCountView = new VertexCounterView()
                {
                    IsInGpuBuffer = false,
                    VertexCount = vertexBuffer.vertexCount,
                },
                VertexSize = vertexBuffer.vertexSize,
                ShaderReadView = vertexBuffer.view
            };
        }
    }
}
