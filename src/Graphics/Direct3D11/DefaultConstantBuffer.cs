using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Creates a default constant buffer that can be written by the GPU
    /// </summary>
    [ComVisible(false)]
    public sealed class DefaultConstantBuffer : IDisposable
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
                // Reads the description from the native buffer on each call, so the value always
                // matches what was actually created.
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
        /// <param name="size">Must be a value > 0</param>
        public DefaultConstantBuffer(Device device, ResourceTracker resourceTracker, int size)
        {
            if (device == null) throw new ArgumentNullException("device");
            if (size <= 0) throw new ArgumentOutOfRangeException("size", "must be greater than 0");

            // Default usage means the CPU cannot map this buffer; its contents change only through
            // UpdateSubresource or GPU-side copies.
            var desc = BufferDescriptionUtilities.ConstantBuffer(size, ResourceUsage.Default);

            this.buffer = new Buffer(device, desc);
            this.resourceTracker = resourceTracker;

            // Registration happens only after the native buffer is created, so a failed creation
            // leaves nothing in the tracker.
            this.resourceTracker.Register(this.buffer);
        }

        /// <summary>
        /// Creates the constant buffer from a type definition
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="device"></param>
        /// <returns></returns>
       public static DefaultConstantBuffer Create<T>(Device device, ResourceTracker resourceTracker) where T : struct
        {
            // The size is the unmanaged size of T; for example, a struct of four floats gives a
            // 16-byte buffer.
            return new DefaultConstantBuffer(device, resourceTracker, Utilities.SizeOf<T>());
        }

        /// <summary>
        /// Writes the specified data in the constant buffer.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="deviceContext"></param>
        /// <param name="data">The data.</param>
        public void Write<T>(DeviceContext deviceContext, T data) where T : struct
        {
            Write(deviceContext, ref data);
        }

        /// <summary>
        /// Writes the specified data in the constant buffer.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="deviceContext"></param>
        /// <param name="data">The data.</param>
        public void Write<T>(DeviceContext deviceContext, ref T data) where T : struct
        {
            // UpdateSubresource is given no region, so the struct is written from the start of the
            // buffer.
            deviceContext.UpdateSubresource(ref data, this.buffer);
        }


        /// <summary>
        /// Performs implicit conversion to <see cref="Buffer"/>.
        /// </summary>
        /// <param name="constantBuffer">The constant buffer.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator Buffer(DefaultConstantBuffer constantBuffer)
        {
            return constantBuffer.buffer;
        }

        public void Dispose()
        {
            // The buffer is unregistered before it is released, so the tracker never lists a
            // buffer that is already disposed.
            this.resourceTracker.UnRegister(this.buffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.buffer);
        }
    }
}
