using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// Unordered access `view` for an existing 2d texture.
	/// </summary>
	/// <remarks>
	/// Automatically allocates its own UAV resource.
	/// </remarks>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class Texture2dUnorderedView : IDisposable
	{
		#region Fields
		ResourceTracker resourceTracker;
		Texture2D parentTexture;
		UnorderedAccessView view;
		Size2 textureSize;
		int arraySize;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the dimensions of the underlying texture object
		/// </summary>
		public Size2 Size {
			get { return textureSize; }
		}

		/// <summary>
		/// gets the number of elements in the underlying texture array
		/// </summary>
		/// <remarks>Or 1 if not an array</remarks>
		public int ArraySize {
			get { return arraySize; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Check that texture has the correct flags to be used with this view
		/// </summary>
		/// <throws cref="ArgumentException">If texture does not have correct usage flags</throws>
		void Validate(SharpDX.Direct3D11.Texture2D texture)
		{
			if (texture == null) {
				throw new System.ArgumentNullException("texture");
			}

			var desc = texture.Description;
			if (!desc.BindFlags.HasFlag(SharpDX.Direct3D11.BindFlags.UnorderedAccess)) {
				throw new System.ArgumentException("texture", "does not have shader resource flag");
			}
		}
		#endregion

		#region Construction
		Texture2dUnorderedView() { }

		/// <summary>
		/// Create and read view using a view configuration
		/// </summary>
		/// <param name="texture">The texture to receive the view</param>
		/// <param name="resourceTracker">The resource tracker under which to register the resource view</param>
		/// <param name="description">Read view setup parameters</param>
		Texture2dUnorderedView(Texture2D texture, ResourceTracker resourceTracker, ref UnorderedAccessViewDescription description)
		{
			Validate(texture);

			// A separate reference to the texture, released in Dispose independently of the
			// caller's one.
			this.parentTexture = texture.QueryInterface<Texture2D>();
			// The default view targets mip 0, so Size matches the full texture.
			this.view = new UnorderedAccessView(texture.Device, texture, description);
			var textureDescription = texture.Description;
			this.textureSize.Width = textureDescription.Width;
			this.textureSize.Height = textureDescription.Height;
			this.arraySize = textureDescription.ArraySize;
			this.resourceTracker = resourceTracker;
			this.resourceTracker.RegisterView(this.view);
		}

		/// <summary>
		/// Simple default constructor.
		/// </summary>
		/// <remarks>
		/// Parameters to the underlying unordered access view are generated from the texture description.
		/// </remarks>
		public Texture2dUnorderedView(Texture2D texture, ResourceTracker resourceTracker)
		{
			Validate(texture);

			this.parentTexture = texture.QueryInterface<Texture2D>();
			this.view = new UnorderedAccessView(texture.Device, texture);
			var textureDescription = texture.Description;
			this.textureSize.Width = textureDescription.Width;
			this.textureSize.Height = textureDescription.Height;
			this.arraySize = textureDescription.ArraySize;
			this.resourceTracker = resourceTracker;
			this.resourceTracker.RegisterView(this.view);
		}

		/// <inheritdoc cref="Texture2dResource(Texture2D)" />
		public static Texture2dUnorderedView WithFormat(SharpDX.Direct3D11.Texture2D texture, ResourceTracker resourceTracker, Format viewFormat)
		{
			var description = new UnorderedAccessViewDescription
			{
				Dimension = UnorderedAccessViewDimension.Texture2D,
				Format = viewFormat,
				Texture2D = new UnorderedAccessViewDescription.Texture2DResource
				{
					MipSlice = 0,
				},
			};

			return new Texture2dUnorderedView(texture, resourceTracker, ref description);
		}
		#endregion

		/// <summary>
		/// Gets the texture that the view was created from
		/// </summary>
		public Texture2D ParentTexture
		{
			get { return parentTexture; }
		}

		/// <summary>
		/// Gets the resource view
		/// </summary>
		public UnorderedAccessView View
		{
			get { return view; }
		}
		#region IDisposable

		public void Dispose()
		{
			// The view is unregistered before it is released, so the tracker never sees a disposed
			// view.
			resourceTracker.UnRegisterView(this.view);
			SeldaVik.Core.Utilities.SafeDispose(ref this.view);
			SeldaVik.Core.Utilities.SafeDispose(ref this.parentTexture);
		}
		#endregion
	}
}
