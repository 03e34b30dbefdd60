using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Creates a constant buffer that can be re-written by the CPU and read by the GPU
    /// </summary>
    [ComVisible(false)]
    public sealed class DynamicConstantBuffer : IDisposable
    {
        private ResourceTracker resourceTracker;
        private Buffer buffer;
        private readonly int defaultBindSlot;
        private readonly ResourceBindingStageFlags defaultBindStages;

        /// <summary>
        /// Creates a constant buffer
        /// </summary>
        /// <param name="device"></param>
        /// <param name="size">Must be a value > 0</param>
        /// <param name="resourceTracker"></param>
        /// <param name="initialData">Optional initial data for the buffer to contain</param>
        /// <param name="defaultBindSlot">The default register index to attach the buffer to for a graphics pipeline</param>
        /// <param name="defaultStages">The default pipeline stages to attach the buffer to for a graphics pipeline</param>
        public DynamicConstantBuffer(Device device, ResourceTracker resourceTracker, int size, IntPtr initialData, int defaultBindSlot = 0, ResourceBindingStageFlags defaultStages = ResourceBindingStageFlags.None)
        {
            if (device == null) throw new ArgumentNullException("device");
            if (size <= 0) throw new ArgumentOutOfRangeException("size", "must be greater than 0");

            // Dynamic usage gives the CPU write access and the GPU read access, which allows the
            // contents to be rewritten every frame.
            var desc = BufferDescriptionUtilities.ConstantBuffer(size, ResourceUsage.Dynamic);

            // IntPtr.Zero means no initial data; the buffer is created without defined contents.
            if (initialData != IntPtr.Zero)
            {
                // The stream wraps the caller's pointer rather than owning memory, so initialData
                // must point to at least size readable bytes.
                var initialBufferData = new DataStream(initialData, size, true, true);
                this.buffer = new Buffer(device, initialBufferData, desc);
            }
            else
            {
                this.buffer = new Buffer(device, desc);
            }

            // The default slot and stages are only stored here; they take effect when a wrapper
            // attaches the buffer through its default-slot method.
            this.defaultBindSlot = defaultBindSlot;
            this.defaultBindStages = defaultStages;

            this.resourceTracker = resourceTracker;
            // Registration happens only after creation succeeds, whichever constructor path was
            // taken.
            this.resourceTracker.Register(this.buffer);
        }

        /// <summary>
        /// Gets the size of the constant buffer
        /// </summary>
        /// <value>The size.</value>
        public int Size
        {
            get
            {
                return buffer.Description.SizeInBytes;
            }
        }
                /// <summary>
        /// The default bind slot to use as a register constant in a shader
        /// </summary>
        /// <value>The default bind slot.</value>
        public int DefaultBindSlot { get { return defaultBindSlot; } }

        /// <summary>
        /// The underlying native pointer for this instance
        /// </summary>
        /// <value>The native pointer.</value>
        public IntPtr NativePointer { get { return this.buffer.NativePointer; } }

        /// <summary>
        /// The default binding stages to attach this buffer to a pipeline
        /// </summary>
        /// <value>The default stages.</value>
        public ResourceBindingStageFlags DefaultBindStages
        {
            get { return defaultBindStages; }
        }

        /// <summary>
        /// Creates the constant buffer from a type definition
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="device"></param>
        /// <returns></returns>
        public static DynamicConstantBuffer Create<T>(Device device, ResourceTracker resourceTracker) where T : struct
        {
            return new DynamicConstantBuffer(device, resourceTracker, Utilities.SizeOf<T>(), IntPtr.Zero);
        }

        /// <summary>
        /// Creates a constant buffer from a type definition and element count (e.g array of T)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="device"></param>
        /// <param name="elementCount">The number of elements the type occurs in the buffer</param>
        /// <returns></returns>
        public static DynamicConstantBuffer Create<T>(Device device, ResourceTracker resourceTracker, int elementCount) where T : struct
        {
            // The byte size is the element size times the count; for example, a 16-byte struct
            // with elementCount 4 gives 64 bytes. A count of zero or less fails the size check in
            // the constructor.
            return new DynamicConstantBuffer(device, resourceTracker, Utilities.SizeOf<T>() * elementCount, IntPtr.Zero);
        }

        /// <param name="device"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static DynamicConstantBuffer Create(Device device, ResourceTracker resourceTracker, int size)
        {
            return new DynamicConstantBuffer(device, resourceTracker, size, IntPtr.Zero);
        }

        public void Dispose()
        {
            this.resourceTracker.UnRegister(this.buffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.buffer);
        }

        /// <summary>
        /// Performs implicit conversion to <see cref="Buffer"/>.
        /// </summary>
        /// <param name="constantBuffer">The constant buffer.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator Buffer(DynamicConstantBuffer constantBuffer)
        {
            return constantBuffer.buffer;
        }
    }

    /// <summary>
    /// Represents an <see cref="DynamicConstantBuffer"/> with the same data written multiple times
    /// Is fast for static constants in an effect
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [ComVisible(false)]
    public sealed class DynamicConstantBufferWithData<T> : IDisposable
        where T : struct
    {
        private DynamicConstantBuffer buffer;
        private T data;
        private bool isDirty;

        /// <summary>
        /// Data to be written when <see cref="Attach"/> is called
        /// </summary>
        public T Data
        {
            get { return data; }
            // Any assignment marks the data dirty, even when the new value equals the old one.
            set { data = value; isDirty = true; }
        }

        public void SetData(ref T data)
        {
            this.data = data;
            isDirty = true;
        }

        /// <summary>
        /// Flags if the buffer should be written when <see cref="Attach"/> is called
        /// </summary>
        public bool IsDirty { get { return isDirty; } }

        /// <summary>
        /// Creates the constant buffer
        /// </summary>
        /// <returns>The constant buffer.</returns>
        /// <param name="device">Device.</param>
        /// <param name="resourceTracker"></param>
        /// <param name="defaultBindSlot">The default register index to attach the buffer to for a graphics pipeline</param>
        /// <param name="defaultStages">The default pipeline stages to attach the buffer to for a graphics pipeline</param>
        public DynamicConstantBufferWithData(Device device, ResourceTracker resourceTracker, int defaultBindSlot = 0, ResourceBindingStageFlags defaultStages = ResourceBindingStageFlags.None)
        {
            if (device == null) throw new ArgumentNullException("device");

            // The buffer is sized for exactly one T, so each write uploads the whole struct.
            this.buffer = new DynamicConstantBuffer(device, resourceTracker, Utilities.SizeOf<T>(), IntPtr.Zero, defaultBindSlot, defaultStages);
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
        /// Attaches to the default slot.
        /// </summary>
        /// <param name="graphicsContext">The graphics context.</param>
        public void AttachToDefaultSlot(Direct3D11GraphicsContext graphicsContext)
        {
            Attach(graphicsContext, this.buffer.DefaultBindSlot, this.buffer.DefaultBindStages);
        }

        /// <summary>
        /// Attaches this instance if it is dirty
        /// </summary>
        public void Attach(Direct3D11GraphicsContext graphicsContext, int slot, ResourceBindingStageFlags stages)
        {
            // Data is uploaded only when dirty, but the buffer is bound on every call, so an
            // unchanged buffer still gets attached to the requested slot.
            if (isDirty)
            {
                graphicsContext.WriteConstantBuffer(buffer, ref this.data);
            }
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.buffer, slot, stages);
        }

        public void Dispose()
        {
            // This wrapper does not touch the tracker itself; the inner buffer's Dispose
            // unregisters the native buffer.
            SeldaVik.Core.Utilities.SafeDispose(ref this.buffer);
        }
    }
}
