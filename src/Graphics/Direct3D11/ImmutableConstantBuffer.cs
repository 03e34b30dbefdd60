using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Creates an immutable constant buffer that can only be written on creation
    /// </summary>
    [ComVisible(false)]
    public sealed class ImmutableConstantBuffer : IDisposable
    {
        private ResourceTracker resourceTracker;
        private Buffer buffer;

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
        /// The underlying native pointer for this instance
        /// </summary>
        /// <value>The native pointer.</value>
        public IntPtr NativePointer { get { return this.buffer.NativePointer; } }

        /// <summary>
        /// Creates a constant buffer
        /// </summary>
        /// <param name="device"></param>
        /// <param name="resourceTracker"></param>
        /// <param name="initialData">The initial data.</param>
        /// <param name="size">Must be a value > 0</param>
        public ImmutableConstantBuffer(Device device, ResourceTracker resourceTracker, IntPtr initialData, int size)
        {
            if (device == null) throw new ArgumentNullException("device");
            if (size <= 0) throw new ArgumentOutOfRangeException("size", "must be greater than 0");
            // An immutable buffer cannot be written after creation, so its contents must be
            // supplied here.
            if (initialData == IntPtr.Zero) throw new ArgumentException("Immutable buffer must be provided with initial data");

            var desc = BufferDescriptionUtilities.ConstantBuffer(size, ResourceUsage.Immutable);

            // Size bytes are read from initialData during creation; the pointer does not need to
            // stay valid afterwards.
            this.buffer = new Buffer(device, initialData, desc);

            this.resourceTracker = resourceTracker;
            this.resourceTracker.Register(this.buffer);
        }

        /// <summary>
        /// Creates the constant buffer from a type definition
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="device"></param>
        /// <param name="initialData">The initial data.</param>
        /// <returns></returns>
        public static ImmutableConstantBuffer Create<T>(Device device, ResourceTracker resourceTracker, T initialData) where T : struct
        {
            return Create(device, resourceTracker, ref initialData);
        }

        /// <summary>
        /// Creates the constant buffer from a type definition
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="device"></param>
        /// <param name="initialData">The initial data.</param>
        /// <returns></returns>
        public unsafe static ImmutableConstantBuffer Create<T>(Device device, ResourceTracker resourceTracker, ref T initialData) where T : struct
        {
            // The stream is sized to hold exactly one T.
            using (var stream = new DataStream(Utilities.SizeOf<T>(), true, true))
            {
                stream.Write(initialData);
                stream.Position = 0;
                // The buffer is created inside the using block, so the stream's memory is still
                // alive while the device copies it; it is released on return.
                return new ImmutableConstantBuffer(device, resourceTracker, stream.DataPointer, Utilities.SizeOf<T>());
            }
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
        public static implicit operator Buffer(ImmutableConstantBuffer constantBuffer)
        {
            return constantBuffer.buffer;
        }
    }
}
