using System;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// Shader resource view on a 2d texture
	/// </summary>
	/// <remarks>
	/// Automatically allocates its own resource view.
	/// See also <see cref="RenderTarget2d"/>.
	/// </remarks>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class Texture2dReadView : IDisposable
	{
		#region Fields
		ResourceTracker resourceTracker;
		ShaderResourceView view;
		Texture2D parentTexture;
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

		/// <summary>
		/// Gets the number of mip levels in the underlying view
		/// </summary>
		public int MipLevels {
			get { return this.view.Description.Texture2D.MipLevels; }
		}

		/// <summary>
		/// Gets the format of the underlying view
		/// </summary>
		public Format Format {
			get { return this.view.Description.Format; }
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
			if (!desc.BindFlags.HasFlag(SharpDX.Direct3D11.BindFlags.ShaderResource)) {
				throw new System.ArgumentException("texture", "does not have shader resource flag");
			}
		}
		#endregion

		#region Construction
		Texture2dReadView() { }

		/// <summary>
		/// Create read view using a view configuration
		/// </summary>
		/// <param name="texture">The texture to receive the view</param>
		/// <param name="resourceTracker">The resource tracker under which to register the resource view</param>
		/// <param name="description">Read view setup parameters</param>
		public Texture2dReadView(Texture2D texture, ResourceTracker resourceTracker, ref ShaderResourceViewDescription description)
		{
			Validate(texture);

			// QueryInterface hands back a separate reference to the same texture, so this view
			// holds its own reference and Dispose can release it without touching the caller's.
			this.parentTexture = texture.QueryInterface<Texture2D>();
			// The view is created only after validation, so a texture without the shader resource
			// bind flag throws before any native object is allocated.
			this.view = new ShaderResourceView(texture.Device, texture, description);
			var textureDescription = texture.Description;
			this.textureSize.Width = textureDescription.Width;
			this.textureSize.Height = textureDescription.Height;
			// For a non-array texture the description reports an array size of 1, never 0.
			this.arraySize = textureDescription.ArraySize;
			this.resourceTracker = resourceTracker;
			// Registration is the last step, so the tracker only ever sees views whose fields are
			// fully set.
			this.resourceTracker.RegisterView(this.view);
		}

		/// <summary>
		/// Simple default constructor
		/// </summary>
		public Texture2dReadView(Texture2D texture, ResourceTracker resourceTracker)
		{
			Validate(texture);

			this.parentTexture = texture.QueryInterface<Texture2D>();
			this.view = new ShaderResourceView(texture.Device, texture);
			var textureDescription = texture.Description;
			this.textureSize.Width = textureDescription.Width;
			this.textureSize.Height = textureDescription.Height;
			this.arraySize = textureDescription.ArraySize;
			this.resourceTracker = resourceTracker;
			this.resourceTracker.RegisterView(this.view);
		}

		/// <inheritdoc cref="Texture2dResource(Texture2D)" />
		public Texture2dReadView(ShaderResourceView textureView, ResourceTracker resourceTracker)
		{
			// The wrapped view is used as it stands and not validated here; the texture is fetched
			// back from it, and Dispose releases both the view and that texture.
			this.parentTexture = textureView.ResourceAs<Texture2D>();
			this.view = textureView;
			var textureDescription = this.parentTexture.Description;
			this.textureSize.Width = textureDescription.Width;
			this.textureSize.Height = textureDescription.Height;
			this.arraySize = textureDescription.ArraySize;
			this.resourceTracker = resourceTracker;
			this.resourceTracker.RegisterView(this.view);
		}

		/// <inheritdoc cref="Texture2dResource(Texture2D)" />
		public static Texture2dReadView WithFormat(SharpDX.Direct3D11.Texture2D texture, ResourceTracker resourceTracker, Format viewFormat)
		{
			// Multisampled textures need the multisampled dimension, and that dimension ignores
			// the mip fields set below.
			var description = new ShaderResourceViewDescription
			{
				Dimension = texture.Description.SampleDescription.Count > 1 ? ShaderResourceViewDimension.Texture2DMultisampled : ShaderResourceViewDimension.Texture2D,
				Format = viewFormat,
				Texture2D = new ShaderResourceViewDescription.Texture2DResource
				{
					MipLevels = -1,
					MostDetailedMip = 0,
				},
			};

			return new Texture2dReadView(texture, resourceTracker, ref description);
		}

		/// <summary>
		/// Takes over the texture and view as given, without QueryInterface or validation, so
		/// Dispose releases the caller's own references.
		/// </summary>
		public static Texture2dReadView FromNative(SharpDX.Direct3D11.Texture2D texture, ResourceTracker resourceTracker, ShaderResourceView resourceView)
		{
			var output = new Texture2dReadView();
			var textureDescription = texture.Description;
			output.parentTexture = texture;
			output.textureSize.Width = textureDescription.Width;
			output.textureSize.Height = textureDescription.Height;
			output.arraySize = textureDescription.ArraySize;
			output.view = resourceView;
			output.resourceTracker = resourceTracker;
			output.resourceTracker.RegisterView(output.view);
			return output;
		}

		/// <inheritdoc cref="Texture2dResource(Texture2D)" />
		public static Texture2dReadView MipSlice(SharpDX.Direct3D11.Texture2D texture, ResourceTracker resourceTracker, int sliceIndex)
		{
			// Exposes one mip level only; sliceIndex must be below the texture's mip count or view
			// creation fails.
			var description = new ShaderResourceViewDescription
			{
				Dimension = ShaderResourceViewDimension.Texture2D,
				Format = texture.Description.Format,
				Texture2D = new ShaderResourceViewDescription.Texture2DResource
				{
					MipLevels = 1,
					MostDetailedMip = sliceIndex,
				},
			};

			return new Texture2dReadView(texture, resourceTracker, ref description);
		}

		/// <inheritdoc cref="Texture2dResource(Texture2D)" />
		public static Texture2dReadView ArraySlice(SharpDX.Direct3D11.Texture2D texture, ResourceTracker resourceTracker, int sliceIndex)
		{
			// Multisampled arrays have no mip levels, so that branch sets only the slice range.
			if (texture.Description.SampleDescription.Count > 1) {
				var description = new ShaderResourceViewDescription
				{
					Dimension = ShaderResourceViewDimension.Texture2DMultisampledArray,
					Format = texture.Description.Format,
					Texture2DMSArray = new ShaderResourceViewDescription.Texture2DMultisampledArrayResource
					{
						ArraySize = 1,
						FirstArraySlice = sliceIndex,
					},
				};

				return new Texture2dReadView(texture, resourceTracker, ref description);
			} else {
				var description = new ShaderResourceViewDescription
				{
					Dimension = ShaderResourceViewDimension.Texture2DArray,
					Format = texture.Description.Format,
					Texture2DArray = new ShaderResourceViewDescription.Texture2DArrayResource
					{
						ArraySize = 1,
						FirstArraySlice = sliceIndex,
						MipLevels = texture.Description.MipLevels,
						MostDetailedMip = 0,
					},
				};

				return new Texture2dReadView(texture, resourceTracker, ref description);
			}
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
		public ShaderResourceView View
		{
			get { return view; }
		}
		#region IDisposable

		public void Dispose()
		{
			// The view is unregistered before it is disposed, so the tracker never holds a
			// reference to a released object.
			resourceTracker.UnRegisterView(this.view);
			SeldaVik.Core.Utilities.SafeDispose(ref this.view);
			// This releases the reference taken by QueryInterface or FromNative, never the
			// caller's own reference from the constructors.
			SeldaVik.Core.Utilities.SafeDispose(ref this.parentTexture);
		}
		#endregion
	}
}
