using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public class StagingBuffer : IDisposable
    {
        Buffer buffer;               

        /// <summary>
        /// Byte-size of the staging buffer.
        /// </summary>
        public int Size
        {
            get { return buffer.Description.SizeInBytes; }
        }

        /// <summary>
        /// Creates a staging buffer denoted by <see cref="size"/>.
        /// </summary>
        /// <param name="size">Size must be > 0.</param>
        public StagingBuffer(Device device, int size)
        {
            if (device == null)
                throw new ArgumentNullException("device");

            if (size < 0)
                throw new ArgumentOutOfRangeException("size", "Must be greater than zero");

            // A staging buffer with CPU read access cannot be bound to the pipeline, so it has no
            // bind flags. It serves only as a copy target for reading back data.
            var desc = new BufferDescription
            {
                BindFlags = BindFlags.None,
                CpuAccessFlags = CpuAccessFlags.Read,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = size,
                Usage = ResourceUsage.Staging
            };

            // This buffer is not registered with any resource tracker.
            buffer = new Buffer(device, desc);
        }

        /// <summary>
        /// Creates a staging buffer from an existing <see cref="Buffer"/>.
        /// </summary>
        /// <param name="buffer">Used to get the Size from.</param>
        /// <returns></returns>
        public static StagingBuffer FromBuffer(Buffer buffer)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");

            // Only the size is taken from the source buffer; no contents are copied.
            return new StagingBuffer(buffer.Device, buffer.Description.SizeInBytes);
        }

        /// <summary>
        /// Create a staging buffer from a existing <see cref="Buffer"/>. The buffer's
        /// content is copied to the staging buffer.
        /// </summary>
        /// <param name="buffer">Buffer in which will be copied.</param>
        /// <param name="deviceContext">Device context to use for copying.</param>
        /// <returns></returns>
        public static StagingBuffer CopyFromBuffer(Buffer buffer, DeviceContext deviceContext)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");

            if (deviceContext == null)
                throw new ArgumentNullException("deviceContext");

            // The staging buffer has the same byte size as the source, which CopyResource
            // requires.
            var stagingBuffer = new StagingBuffer(buffer.Device, buffer.Description.SizeInBytes);

            // The copy is queued on the context; the data becomes readable when the buffer is
            // mapped through the read stream.
            deviceContext.CopyResource(buffer, stagingBuffer);

            return stagingBuffer;
        }
      
        /// <summary>
        /// Gets a <see cref="BufferStreamReader"/> to the buffer.
        /// </summary>
        /// <param name="deviceContext"></param>
        /// <returns></returns>
        public BufferStreamReader AcquireReadStream(DeviceContext deviceContext)
        {
            // The returned reader holds the buffer mapped, so it must be disposed before the
            // buffer is used on the GPU again.
            return new BufferStreamReader(deviceContext, buffer);
        }

        /// <summary>
        /// Performs implicit conversion to <see cref="Buffer"/>.
        /// </summary>
        /// <param name="stagingBuffer">The staging buffer.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator Buffer(StagingBuffer stagingBuffer)
        {
            return stagingBuffer.buffer;
        }

        /// <summary>
        /// Disposes of the buffer, freeing resources.
        /// </summary>
        public void Dispose()
        {
            // The null check and reset make repeated Dispose calls harmless.
            if (buffer != null)
            {
                buffer.Dispose();
                buffer = null;
            }
        }
    }

    [ComVisible(false)]
    public static class StagingBufferExtensionMethods
    {
        /// <summary>
        /// Reads data from the buffer.
        /// </summary>
        /// <param name="dataStreamAction">Action to perform on the data reader.</param>
        public static void ApplyOnReadData(this StagingBuffer stagingBuffer, DeviceContext deviceContext, Action<DataStream> dataStreamAction)
        {
            // The using block unmaps the buffer even if the action throws.
            using (var readStream = stagingBuffer.AcquireReadStream(deviceContext))
            {
                dataStreamAction(readStream.DataStream);
            }
        }

        /// <summary>
        /// Reads data from the buffer.
        /// </summary>
        /// <typeparam name="T">Type of struct to read.</typeparam>
        /// <param name="data">Where to write the data to.</param>
        /// <param name="offset">Offset in <see cref="data"/> to the start of writing.</param>
        /// <param name="count">Number of struct to write.</param>
        public static void ReadData<T>(this StagingBuffer stagingBuffer, DeviceContext deviceContext, T[] data, int offset, int count) where T : struct
        {
            using (var readStream = stagingBuffer.AcquireReadStream(deviceContext))
            {
                // Count elements are written into data starting at offset, so offset plus count
                // must not exceed the array length.
                readStream.DataStream.ReadRange(data, offset, count);
            }
        }

        /// <summary>
        /// Reads data from the buffer.
        /// </summary>
        /// <param name="data">Where to write the data to.</param>
        public static void ReadData<T>(this StagingBuffer stagingBuffer, DeviceContext deviceContext, T[] data) where T : struct
        {
            stagingBuffer.ReadData(deviceContext, data, 0, data.Length);
        }

        /// <summary>
        /// Reads the data from the buffer.
        /// </summary>
        /// <typeparam name="T">Element type.</typeparam>
        /// <returns></returns>
        public static T[] ReadData<T>(this StagingBuffer stagingBuffer, DeviceContext deviceContext) where T : struct
        {
            // The element count uses integer division, so trailing bytes are dropped; for example,
            // a 100-byte buffer with a 12-byte T gives 8 elements, and the last 4 bytes are not
            // read.
            var data = new T[stagingBuffer.Size / Utilities.SizeOf<T>()];
            stagingBuffer.ReadData(deviceContext, data);
            return data;
        }
    }
}
