/*
 * Owns a Direct3D 11 vertex buffer with no CPU access, registers it with a ResourceTracker, and
 * can also expose it to shaders through a raw read view. Implicit conversions let it be passed
 * where a Buffer or a VertexBufferReadView is expected.
 */
using System;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core;
using System.Runtime.InteropServices;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public sealed class WritableVertexBuffer : IDisposable
    {
        readonly ResourceTracker resourceTracker;
        Buffer buffer;
        RawBufferReadView view;

        int vertexSize;
        int vertexCount;

        public WritableVertexBuffer(Device device, ResourceTracker resourceTracker, int vertexSize, int vertexCount, bool allowRawViewAccess)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            if (vertexSize <= 0)
                throw new ArgumentOutOfRangeException("elementSize", "must be greater than 0");
            if (vertexCount <= 0)
                throw new ArgumentOutOfRangeException("elementCount", "must be greater than 0");

            // Size is vertexSize times vertexCount, e.g. 32-byte vertices times 1000 gives 32000
            // bytes; the buffer is created with no initial data and Default usage, so the CPU
            // cannot map it.
            var bd = new BufferDescription() {
                BindFlags = BindFlags.VertexBuffer,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = vertexSize * vertexCount,
                StructureByteStride = vertexSize,
                Usage = ResourceUsage.Default
            };

            if (allowRawViewAccess)
            {
                // A raw view needs both the shader resource binding and the raw view option on the
                // buffer.
                bd.BindFlags |= BindFlags.ShaderResource;
                bd.OptionFlags |= ResourceOptionFlags.BufferAllowRawViews;
            }

            this.resourceTracker = resourceTracker;
            this.vertexCount = vertexCount;
            this.vertexSize = vertexSize;
            buffer = new Buffer(device, null, bd);
            this.resourceTracker.Register(buffer, "");

            if (allowRawViewAccess)
            {
                view = new RawBufferReadView(buffer, this.resourceTracker);
            }
        }

        public void Dispose()
        {
            // Unregisters before disposing, and releases the view before the buffer it was created
            // on.
            resourceTracker.UnRegister(buffer);
            Utilities.SafeDispose(ref view);
            Utilities.SafeDispose(ref buffer);
        }

        public static implicit operator Buffer(WritableVertexBuffer vertexBuffer)
        {
            return vertexBuffer.buffer;
        }

        public static implicit operator VertexBufferReadView(WritableVertexBuffer vertexBuffer)
        {
            // Describes the whole buffer from vertex 0 with the vertex count held on the CPU side;
            // ShaderReadView is null when raw access was not requested.
            return new VertexBufferReadView() {
                Buffer = vertexBuffer.buffer,
                FirstVertexLocation = 0,
                VertexCountView = new VertexCounterView() {
                    IsInGpuBuffer = false,
                    VertexCount = vertexBuffer.vertexCount
                },
                VertexSize = vertexBuffer.vertexSize,
                ShaderReadView = vertexBuffer.view
            };
        }
    }
}
