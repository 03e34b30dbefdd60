using System;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// Cube texture of six square faces that can be bound as a render target one face at a time
	/// and read as a cube in a shader
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class RenderTargetCube : IDisposable
	{
		#region Fields
		readonly ResourceTracker resourceTracker;
		private Texture2D texture;
		private int size;
		private Format format;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the edge length of each face
		/// </summary>
		public int Size
		{
			get { return this.size; }
		}

		/// <summary>
		/// Gets the format of each texture pixel
		/// </summary>
		public Format Format
		{
			get { return this.format; }
		}

		/// <summary>
		/// Gets the texture object
		/// </summary>
		public Texture2D ParentTexture
		{
			get { return this.texture; }
		}
		#endregion

		#region Construction
		private RenderTargetCube(SharpDX.Direct3D11.Device device, ResourceTracker resourceTracker, Texture2DDescription desc)
		{
			this.texture = new Texture2D(device, desc);
			this.size = desc.Width;
			this.format = desc.Format;
			this.resourceTracker = resourceTracker;
			this.resourceTracker.Register(this.texture);
		}

		private static Texture2DDescription Describe(SharpDX.Direct3D11.Device device, int size, Format format)
		{
			if (device == null) { throw new ArgumentNullException("device"); }
			if (size <= 0) { throw new ArgumentOutOfRangeException("size", "Must be greater than 0"); }

			return new Texture2DDescription {
				Width = size,
				Height = size,
				ArraySize = 6,
				MipLevels = 1,
				Format = format,
				BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource,
				CpuAccessFlags = CpuAccessFlags.None,
				OptionFlags = ResourceOptionFlags.TextureCube,
				SampleDescription = new SampleDescription(1, 0),
				Usage = ResourceUsage.Default,
			};
		}

		/// <summary>
		/// Creates a cube render target with a single mip level
		/// </summary>
		public static RenderTargetCube SingleMip(SharpDX.Direct3D11.Device device, ResourceTracker resourceTracker, int size, Format format)
		{
			return new RenderTargetCube(device, resourceTracker, Describe(device, size, format));
		}

		/// <summary>
		/// Creates a cube render target that contains all mip levels and can generate them
		/// </summary>
		public static RenderTargetCube WithFullMip(SharpDX.Direct3D11.Device device, ResourceTracker resourceTracker, int size, Format format)
		{
			var desc = Describe(device, size, format);
			desc.MipLevels = 0;
			desc.OptionFlags |= ResourceOptionFlags.GenerateMipMaps;
			return new RenderTargetCube(device, resourceTracker, desc);
		}
		#endregion

		#region Views
		/// <summary>
		/// Acquires a shader view that reads the texture as a cube
		/// </summary>
		public Texture2dReadView AcquireReadView()
		{
			var description = new ShaderResourceViewDescription {
				Dimension = ShaderResourceViewDimension.TextureCube,
				Format = this.format,
				TextureCube = new ShaderResourceViewDescription.TextureCubeResource {
					MipLevels = -1,
					MostDetailedMip = 0,
				},
			};
			return new Texture2dReadView(this.texture, this.resourceTracker, ref description);
		}

		/// <summary>
		/// Fills the array with one render view per face, in Direct3D face order; each view must be
		/// disposed by the caller
		/// </summary>
		public void AquireSliceRenderViews(Texture2dRenderView[] renderViews)
		{
			for (int i = 0; i < 6; ++i)
			{
				renderViews[i] = Texture2dRenderView.ArraySlice(this.texture, this.resourceTracker, i);
			}
		}
		#endregion

		/// <summary>
		/// Gets the texture object
		/// </summary>
		public static implicit operator Texture2D(RenderTargetCube renderTarget)
		{
			return renderTarget.texture;
		}

		#region IDisposable
		public void Dispose()
		{
			this.resourceTracker.UnRegister(this.texture);
			SeldaVik.Core.Utilities.SafeDispose(ref this.texture);
		}
		#endregion
	}
}
