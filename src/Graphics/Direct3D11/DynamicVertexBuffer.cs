/*
 * Creates a fixed-size vertex buffer the CPU can write through Dynamic usage, for vertex data that
 * is refilled from the CPU. Unlike the structured buffer classes, it takes no ResourceTracker, so
 * the buffer is never registered and Dispose simply releases it. Besides converting to a raw
 * Buffer, an instance converts to a VertexBufferReadView that describes the whole buffer with a
 * vertex count held on the CPU side.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class DynamicVertexBuffer : IDisposable
    {
        private Buffer buffer;
        /// <summary>
        /// The number of vertices the buffer was sized for; ElementCount exposes it.
        /// </summary>
        private int vertexCount;
        /// <summary>
        /// The byte size of one vertex. It is kept so the VertexBufferReadView conversion can
        /// report the stride.
        /// </summary>
        private int vertexSize;

        public int ElementCount
        { 
            get
            {
                return vertexCount;
            }
        }

        public IntPtr NativePointer
        {
            get
            {
                return this.buffer.NativePointer;
            }
        }

        /// <summary>
        /// Both arguments must be positive. The byte size is vertexSize times vertexCount, so a
        /// 24-byte vertex with 1000 vertices gives 24000 bytes.
        /// </summary>
        public DynamicVertexBuffer(Device device, int vertexSize, int vertexCount)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (vertexSize <= 0)
            {
                throw new ArgumentOutOfRangeException("vertexSize", "must be greater than 0");
            }

            if (vertexCount <= 0)
            {
                throw new ArgumentOutOfRangeException("vertexCount", "must be greater than 0");
            }

            // BindFlags.VertexBuffer with no structured option flag means shaders cannot bind this
            // buffer as a structured resource; it is meant for input-assembler binding.
            BufferDescription description = new BufferDescription()
            {
                BindFlags = BindFlags.VertexBuffer,
                CpuAccessFlags = CpuAccessFlags.Write,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = vertexSize * vertexCount,
                StructureByteStride = vertexSize,
                Usage = ResourceUsage.Dynamic
            };

            this.vertexCount = vertexCount;
            this.vertexSize = vertexSize;

            this.buffer = new Buffer(device, description);
        }

        /// <summary>
        /// The vertex stride comes from Utilities.SizeOf&lt;T&gt;; elementCount becomes the vertex
        /// count.
        /// </summary>
        public static DynamicVertexBuffer Create<T>(Device device, int elementCount)
        where T : struct
        {
            return new DynamicVertexBuffer(device, Utilities.SizeOf<T>(), elementCount);
        }

        /// <summary>
        /// Setting the field to null after disposing makes a second Dispose call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.buffer != null)
            {
                this.buffer.Dispose();
                this.buffer = null;
            }
        }

        public static implicit operator Buffer(DynamicVertexBuffer vertexBuffer)
        {
            return vertexBuffer.buffer;
        }

        /// <summary>
        /// The view always starts at vertex 0 and covers every vertex. IsInGpuBuffer is false
        /// because the count is the CPU-side ElementCount rather than a GPU-written counter. No
        /// ShaderReadView is set.
        /// </summary>
        public static implicit operator VertexBufferReadView(DynamicVertexBuffer vertexBuffer)
        {
            return new VertexBufferReadView
            {
                Buffer = vertexBuffer.buffer,
                FirstVertexLocation = 0,
                VertexCountView = new VertexCounterView
                {
                    IsInGpuBuffer = false,
                    VertexCount = vertexBuffer.ElementCount
                },
                VertexSize = vertexBuffer.vertexSize,
            };
        }
    }
}
