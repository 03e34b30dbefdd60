using System;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// Streaming reader of the contents of a buffer in staging memory
	/// </summary>
	/// <remarks>
	/// See also <see cref="StagingBuffer.AcquireReadStream"/>.
	/// </remarks>
	[System.Runtime.InteropServices.ComVisible(false)]
	public struct BufferStreamReader : IDisposable
	{
		readonly DeviceContext deviceContext;
		readonly Buffer buffer;
		readonly DataStream dataStream;
		bool isDisposed;

		/// <summary>
		/// Gets the data stream to read from.
		/// </summary>
		public DataStream DataStream
		{
			get
			{
				if (isDisposed) {
					throw new ObjectDisposedException("buffer reader");
				}
				return this.dataStream;
			}
		}

		/// <summary>
		/// Maps the whole buffer for reading; it blocks until the GPU has finished writing it.
		/// </summary>
		internal BufferStreamReader(DeviceContext deviceContext, Buffer buffer)
		{
			this.deviceContext = deviceContext;
			this.buffer = buffer;
			isDisposed = false;
			this.deviceContext.MapSubresource(this.buffer, MapMode.Read, MapFlags.None, out this.dataStream);
		}

		public void Dispose()
		{
			deviceContext.UnmapSubresource(this.buffer, 0);
			isDisposed = true;
		}
	}
}
