using System;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// Streaming reader of texture 2d contents
	/// </summary>
	/// <remarks>
	/// See also <see cref="Texture2DExtensions.AcquireStreamReader"/>.
	/// </remarks>
	[System.Runtime.InteropServices.ComVisible(false)]
	public struct Texture2dStreamReader : IDisposable
	{
		#region Fields
		/// <summary>
		/// Being a struct, copies share the mapping, but isDisposed is per copy, so only one copy
		/// should be disposed.
		/// </summary>
		readonly DeviceContext deviceContext;
		readonly Texture2D texture;
		readonly DataStream dataStream;
		readonly int subResourceIndex;
		bool isDisposed;
		#endregion

		#region Properties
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

		#endregion

		/// <summary>
		/// Gets the pitch in bytes of the data row
		/// </summary>
		public readonly int RowPitch;
		#region Construction
		/// <summary>
		/// Creates an instance of a stream reader for the specified slice
		/// </summary>
		internal Texture2dStreamReader(DeviceContext deviceContext, Texture2D texture, int mipSlice, int arraySlice)
		{
			this.deviceContext = deviceContext;
			this.texture = texture;
			isDisposed = false;

			int subresource;
			// The out value is discarded; only the returned index is used for both map and unmap.
			this.subResourceIndex = texture.CalculateSubResourceIndex(mipSlice, arraySlice, out subresource);

			// Read mapping requires a texture created with staging usage and CPU read access, and
			// it blocks until the GPU has finished writing the texture.
			var databox = this.deviceContext.MapSubresource(this.texture, this.subResourceIndex, MapMode.Read, MapFlags.None, out this.dataStream);
			// Rows can be padded, so readers must step by RowPitch and not by width times pixel
			// size.
			this.RowPitch = databox.RowPitch;
		}
		#endregion

		#region IDisposable

		public void Dispose()
		{
			// Not guarded by isDisposed, so a second Dispose unmaps a second time.
			deviceContext.UnmapSubresource(this.texture, this.subResourceIndex);
			isDisposed = true;
		}
		#endregion
	}
}
