using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// Longevous texture that does not support mapping this, only writing the content at construction time.
	/// </summary>
	/// <remarks>
	/// Cannot be bound as an output by design. See also <see cref="RenderTarget3d" />,
	/// </remarks>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ImmutableTexture3d : IDisposable
	{
		#region Fields
		readonly ResourceTracker resourceTracker;
		private Texture3D texture;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the resource tracker that has acquired this render target
		/// </summary>
		internal ResourceTracker ResourceTracker
		{
			get { return this.resourceTracker; }
		}
		#endregion

		#region Construction
		/// <summary>
		/// Takes ownership of the texture; Dispose unregisters and releases it.
		/// </summary>
		private ImmutableTexture3d(Texture3D texture, ResourceTracker resourceTracker)
		{
			this.texture = texture;
			this.resourceTracker = resourceTracker;
			this.resourceTracker.Register(this.texture);
		}

		/// <summary>
		/// Creates a 3d image with a single full mip level and optionally allows UAV use
		/// </summary>
		/// <param name="device">The device to create a texture with</param>
		/// <param name="resourceTracker">The resource tarcker to register this resource under</param>
		/// <param name="size">The volume dimensions of the texture</param>
		/// <param name="format">The pixel format fo the texture</param>
		/// <param name="dataBox">The data to populate the texture with on its first read</param>
		/// <returns>A new instance over the newly acquired texture</returns>
		public static ImmutableTexture3d SingleArray(SharpDX.Direct3D11.Device device, ResourceTracker resourceTracker, 
			Int3 size, Format format, DataBox dataBox)
		{
			if (device == null) { throw new ArgumentNullException("device"); }

			var description = TextureDescriptionPresets.Immutable3d(size, format);

			// The single DataBox must hold the whole volume, with its row and slice pitches
			// matching the size and format, because immutable content cannot be set later.
			return new ImmutableTexture3d(new Texture3D(device, description, new DataBox[] { dataBox }), resourceTracker);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Creates a shader resource view of the texture
		/// </summary>
		public Texture3dReadView AcquireReadView()
		{
			return new Texture3dReadView(this.texture, this.resourceTracker);
		}
		#endregion

		public static implicit operator Texture3D(ImmutableTexture3d texture)
		{
			return texture.texture;
		}

		#region IDisposable

		public void Dispose()
		{
			// Unregistered before release, so the tracker never holds a disposed texture.
			this.resourceTracker.UnRegister(this.texture);
			SeldaVik.Core.Utilities.SafeDispose(ref this.texture);
		}
		#endregion
	}
}
