using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// Render target for a 2d texture
	/// </summary>
	/// <remarks>
	/// Automatically allocates its own resource view.
	/// See also <see cref="RenderTarget2d" />.
	/// </remarks>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class Texture2dRenderView : IDisposable
	{
		#region Fields
		ResourceTracker resourceTracker;
		Texture2D parentTexture;
		RenderTargetView view;
		Size2 textureSize;
		#endregion

		#region Properties

		/// <summary>
		/// Gets the dimensions of the underlying texture object
		/// </summary>
		public Size2 Size
		{
			get { return this.textureSize; }
		}
		#endregion

		#region Methods

		/// <summary>
		/// Check that texture has the correct flags to be used with this view
		/// </summary>
		void Validate(Texture2D texture)
		{
			if (texture == null) {
				throw new ArgumentNullException("texture");
			}

			var desc = texture.Description;
			if (!desc.BindFlags.HasFlag(BindFlags.RenderTarget)) {
				throw new ArgumentException("texture", "Buffer does not have render target flag");
			}
		}
		#endregion

		#region Construction
		/// <summary>
		/// Construct a new render target 2d from the specified buffer, using the specified parameters
		/// </summary>
		/// <param name="texture">2d texture that will become a render target</param>
		/// <param name="resourceTracker">The resource tracker to register this view under</param>
		/// <param name="description">Parameters defining the view</param>
		Texture2dRenderView(SharpDX.Direct3D11.Texture2D texture, ResourceTracker resourceTracker, ref RenderTargetViewDescription description)
		{
			Validate(texture);
			this.view = new RenderTargetView(texture.Device, texture, description);

			// Held as a separate reference so that Dispose can release it independently of the
			// caller's texture.
			this.parentTexture = texture.QueryInterface<Texture2D>();
			var textureDescription = texture.Description;

			// The reported size is that of the targeted mip level. For example, with a 100x30
			// texture at mip 3, each step halves the size: 50x15, 25x7, 12x3.
			int mipLevel = (this.view.Description.Dimension == RenderTargetViewDimension.Texture2DMultisampledArray) ? 0 : this.view.Description.Texture2D.MipSlice;
			int mipWidth = textureDescription.Width;
			int mipHeight = textureDescription.Height;
			// Integer halving can reach 0 on non-square textures, and the clamp below raises it
			// back to 1, since a mip level is never smaller than 1x1.
			for (int i = 0; i < mipLevel; i++) { 
				mipWidth = mipWidth / 2;
				mipHeight = mipHeight / 2;
			}
			mipWidth = (mipWidth <= 0) ? 1 : mipWidth;
			mipHeight = (mipHeight <= 0) ? 1 : mipHeight;

			this.textureSize.Width = mipWidth;
			this.textureSize.Height = mipHeight;
			this.resourceTracker = resourceTracker;
			this.resourceTracker.RegisterView(this.view);
		}

		/// <summary>
		/// Construct a render target based on the parameters of the texture, which must have been created with
		/// the `render target` flag
		/// </summary>
		public Texture2dRenderView(SharpDX.Direct3D11.Texture2D texture, ResourceTracker resourceTracker)
		{
			Validate(texture);
			// The default view covers mip 0, so the full texture size is correct here.
			this.view = new RenderTargetView(texture.Device, texture);
			var textureDescription = texture.Description;
			this.textureSize.Width = textureDescription.Width;
			this.textureSize.Height = textureDescription.Height;
			this.parentTexture = texture.QueryInterface<Texture2D>();
			this.resourceTracker = resourceTracker;
			this.resourceTracker.RegisterView(this.view);
		}

		/// <summary>
		/// Prepare a view of the first texture slice with a non-native format (format usually has same structure
		/// but different interpretation)
		/// </summary>
		public static Texture2dRenderView WithFormat(SharpDX.Direct3D11.Texture2D texture, ResourceTracker resourceTracker, SharpDX.DXGI.Format viewFormat)
		{
			// The view format must be compatible with the texture format, usually from the same
			// typeless family, or view creation fails.
			var description = new RenderTargetViewDescription {
				Dimension = RenderTargetViewDimension.Texture2D,
				Format = viewFormat,
				Texture2D = new RenderTargetViewDescription.Texture2DResource {
					MipSlice = 0,
				},
			};
			return new Texture2dRenderView(texture, resourceTracker, ref description);
		}

		/// <summary>
		/// Prepare a render target of a specific mip slice of a texture with multiple mip levels
		/// </summary>
		/// <param name="texture">The texture to prepare the render target</param>
		/// <param name="resourceTracker">The resource tracker to register acquired views against</param>
		public static Texture2dRenderView MipSlice(SharpDX.Direct3D11.Texture2D texture, ResourceTracker resourceTracker, int sliceIndex)
		{
			var description = new RenderTargetViewDescription {
				Dimension = RenderTargetViewDimension.Texture2D,
				Format = texture.Description.Format,
				Texture2D = new RenderTargetViewDescription.Texture2DResource {
					MipSlice = sliceIndex,
				},
			};
			return new Texture2dRenderView(texture, resourceTracker, ref description);
		}

		/// <summary>
		/// Only the single chosen slice is bound, always at mip 0; sliceIndex must be below the
		/// texture's ArraySize.
		/// </summary>
		public static Texture2dRenderView ArraySlice(SharpDX.Direct3D11.Texture2D texture, ResourceTracker resourceTracker, int sliceIndex)
		{
			if (texture.Description.SampleDescription.Count > 1) {
				var description = new RenderTargetViewDescription {
					Dimension = RenderTargetViewDimension.Texture2DMultisampledArray,
					Format = texture.Description.Format,
					Texture2DMSArray = new RenderTargetViewDescription.Texture2DMultisampledArrayResource {
						ArraySize = 1,
						FirstArraySlice = sliceIndex,
					},
				};
				return new Texture2dRenderView(texture, resourceTracker, ref description);
			} else {
				var description = new RenderTargetViewDescription {
					Dimension = RenderTargetViewDimension.Texture2DArray,
					Format = texture.Description.Format,
					Texture2DArray = new RenderTargetViewDescription.Texture2DArrayResource {
						ArraySize = 1,
						FirstArraySlice = sliceIndex,
						MipSlice = 0,
					},
				};
				return new Texture2dRenderView(texture, resourceTracker, ref description);
			}
		}
		#endregion

		/// <summary>
		/// Gets the underlying view of the render target
		/// </summary>
		public RenderTargetView View
		{
			get { return this.view; }
		}

		/// <summary>
		/// Gets the texture that the view was created from
		/// </summary>
		public Texture2D ParentTexture
		{
			get { return this.parentTexture; }
		}

		/// <summary>
		/// Converts a render view to a <see cref="SharpDX.Direct3D11.RenderTargetView"/>
		/// </summary>
		public static implicit operator RenderTargetView(Texture2dRenderView renderView)
		{
			// A null renderView throws NullReferenceException here rather than converting to null.
			return renderView.view;
		}

		#region IDisposable

		public void Dispose()
		{
			resourceTracker.UnRegisterView(this.view);
			SeldaVik.Core.Utilities.SafeDispose(ref this.view);
			SeldaVik.Core.Utilities.SafeDispose(ref this.parentTexture);
		}
		#endregion
	}
}
