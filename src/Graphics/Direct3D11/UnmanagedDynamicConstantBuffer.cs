using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Manages a <see cref="DynamicConstantBuffer"/> with an accompanying CPU buffer that can be edited and uploaded
    /// </summary>
    [ComVisible(false)]
    public sealed class UnmanagedDynamicConstantBuffer : IDisposable
    {
        /// <summary>
        /// The internal buffer used for this buffer
        /// </summary>
        private DynamicConstantBuffer buffer;

        /// <summary>
        /// The CPU data pointer (allocated)
        /// </summary>
        private IntPtr data;

        /// <summary>
        /// If this buffer needs an upload
        /// </summary>
        private bool isDirty;

        /// <summary>
        /// Dirty state of this buffer
        /// </summary>
        /// <value><c>true</c> if this instance is dirty; otherwise, <c>false</c>.</value>
        public bool IsDirty
        {
            get { return isDirty; }
        }

        /// <summary>
        /// Writes the data to the buffer at a specific position
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="location"></param>
        /// <param name="data"></param>
        public void Write<T>(int location, ref T data) where T : struct
        {
            // There is no bounds check here. The location plus the size of T must stay within the
            // allocated size; for example, a 16-byte struct written at location 16 needs a buffer
            // of at least 32 bytes.
            Utilities.Write(this.data + location, ref data);
            this.isDirty = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnmanagedDynamicConstantBuffer"/> class
        /// </summary>
        /// <param name="device">The device</param>
        /// <param name="resourceTracker"></param>
        /// <param name="size">The size of the buffer to create</param>
        /// <param name="defaultBindSlot">The default register index to attach the buffer to for a graphics pipeline</param>
        /// <param name="defaultStages">The default pipeline stages to attach the buffer to for a graphics pipeline</param>
        public UnmanagedDynamicConstantBuffer(Device device, ResourceTracker resourceTracker, int size, int defaultBindSlot = 0, ResourceBindingStageFlags defaultStages = ResourceBindingStageFlags.None)
        {
            if (device == null) throw new ArgumentNullException("device");

            // The CPU copy has the same size as the GPU buffer, because Flush uploads exactly
            // buffer.Size bytes from it.
            data = Utilities.AllocateMemory(size);

            this.buffer = new DynamicConstantBuffer(device, resourceTracker, size, IntPtr.Zero, defaultBindSlot, defaultStages);
        }

        /// <summary>
        /// The default bind slot to use as a register constant in a shader
        /// </summary>
        /// <value>The default bind slot.</value>
        public int DefaultBindSlot { get { return buffer.DefaultBindSlot; } }

        /// <summary>
        /// The default binding stages to attach this buffer to a pipeline
        /// </summary>
        /// <value>The default stages.</value>
        public ResourceBindingStageFlags DefaultBindStages { get { return buffer.DefaultBindStages; } }

        /// <summary>
        /// Flushes this buffer to the GPU via a graphics context only if it is dirty
        /// </summary>
        public unsafe void Flush(Direct3D11GraphicsContext graphicsContext)
        {
            if (isDirty)
            {
                // The whole CPU copy is uploaded, not just the written range.
                graphicsContext.WriteConstantBufferIntPtr(this.buffer, this.data.ToPointer(), this.buffer.Size);
                // The dirty flag is cleared only after the upload, so later writes trigger another
                // upload.
                isDirty = false;
            }
        }

        /// <summary>
        /// Attaches to the default bind slot
        /// </summary>
        /// <param name="graphicsContext">The graphics context.</param>
        public void AttachToDefaultSlot(Direct3D11GraphicsContext graphicsContext)
        {
            Attach(graphicsContext, this.buffer.DefaultBindSlot, this.buffer.DefaultBindStages);
        }

        /// <summary>
        /// Flushes and attaches this buffer to a register index in a shader
        /// </summary>
        /// <param name="graphicsContext"></param>
        /// <param name="slot"></param>
        /// <param name="stages"></param>
        public void Attach(Direct3D11GraphicsContext graphicsContext, int slot, ResourceBindingStageFlags stages)
        {
            // Flushing before binding ensures the shader sees the latest CPU-side writes.
            Flush(graphicsContext);
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.buffer, slot, stages);
        }

        /// <summary>
        /// The underlying native pointer for this instance
        /// </summary>
        /// <value>The native pointer.</value>
        public IntPtr NativePointer { get { return this.buffer.NativePointer; } }

        /// <summary>
        /// A disposing method
        /// </summary>
        public void Dispose()
        {
            // The GPU buffer is released first, then the unmanaged CPU memory is freed.
            SeldaVik.Core.Utilities.SafeDispose(ref this.buffer);
            Utilities.FreeMemory(this.data);
        }

        /// <summary>
        /// Performs implicit conversion to <see cref="Buffer"/>.
        /// </summary>
        /// <param name="constantBuffer">The constant buffer.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator Buffer(UnmanagedDynamicConstantBuffer constantBuffer)
        {
            return constantBuffer.buffer;
        }
    }
}
