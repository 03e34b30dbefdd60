using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// 2d texture in staging memory that the CPU can read after a copy from the GPU
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class StagingTexture2d : IDisposable
	{
		Texture2D texture;

		/// <summary>
		/// Gets the dimensions of the texture
		/// </summary>
		public Size2 Size
		{
			get { return new Size2(texture.Description.Width, texture.Description.Height); }
		}

		StagingTexture2d(SharpDX.Direct3D11.Device device, Texture2DDescription desc)
		{
			// A staging texture with CPU read access cannot be bound to the pipeline, so it has no
			// bind flags; it is only a copy target.
			desc.BindFlags = BindFlags.None;
			desc.CpuAccessFlags = CpuAccessFlags.Read;
			desc.OptionFlags = ResourceOptionFlags.None;
			desc.Usage = ResourceUsage.Staging;
			this.texture = new Texture2D(device, desc);
		}

		/// <summary>
		/// Creates a staging texture of a single mip and slice
		/// </summary>
		public static StagingTexture2d Create(SharpDX.Direct3D11.Device device, Size2 size, Format format)
		{
			if (device == null)
				throw new ArgumentNullException("device");

			var desc = new Texture2DDescription {
				Width = size.Width,
				Height = size.Height,
				ArraySize = 1,
				MipLevels = 1,
				Format = format,
				SampleDescription = new SampleDescription(1, 0),
			};
			return new StagingTexture2d(device, desc);
		}

		/// <summary>
		/// Creates a staging texture with the size, format, mips and slices of the texture, so that
		/// the texture can be copied into it whole; no contents are copied
		/// </summary>
		public static StagingTexture2d FromTexture(Texture2D texture)
		{
			if (texture == null)
				throw new ArgumentNullException("texture");

			return new StagingTexture2d(texture.Device, texture.Description);
		}

		/// <summary>
		/// Maps one subresource for reading; the reader must be disposed before the texture is
		/// copied into again
		/// </summary>
		public Texture2dStreamReader AcquireReadStream(DeviceContext deviceContext, int mipSlice, int arraySlice)
		{
			return new Texture2dStreamReader(deviceContext, this.texture, mipSlice, arraySlice);
		}

		public static implicit operator Texture2D(StagingTexture2d stagingTexture)
		{
			return stagingTexture.texture;
		}

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref this.texture);
		}
	}
}
