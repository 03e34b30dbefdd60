using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// Depth/stencil view on a 2d texture
	/// </summary>
	/// <remarks>
	/// Automatically allocates its own resource view.
	/// See also <see cref="DepthStencil2d" />.
	/// </remarks>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class Texture2dDepthView : IDisposable
	{
		#region Fields
		ResourceTracker resourceTracker;
		Texture2D parentTexture;
		DepthStencilView view;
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

		/// <summary>
		/// Gets the underlying depth stencil view
		/// </summary>
		public DepthStencilView View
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
		#endregion

		#region Construction
		Texture2dDepthView(Texture2D texture, ResourceTracker resourceTracker, ref DepthStencilViewDescription description)
		{
			if (texture == null) {
				throw new ArgumentNullException("texture");
			}
			if (!texture.Description.BindFlags.HasFlag(BindFlags.DepthStencil)) {
				throw new ArgumentException("texture", "does not have depth stencil flag");
			}

			this.view = new DepthStencilView(texture.Device, texture, description);
			this.parentTexture = texture.QueryInterface<Texture2D>();
			var textureDescription = texture.Description;
			this.textureSize.Width = textureDescription.Width;
			this.textureSize.Height = textureDescription.Height;
			this.resourceTracker = resourceTracker;
			this.resourceTracker.RegisterView(this.view);
		}

		static DepthStencilViewDescription Describe(Texture2D texture, DepthStencilViewFlags flags)
		{
			var textureDescription = texture.Description;
			var description = new DepthStencilViewDescription {
				Format = (Format)textureDescription.Format.GetDepthViewFormat(),
				Flags = flags,
			};

			if (textureDescription.SampleDescription.Count > 1) {
				description.Dimension = DepthStencilViewDimension.Texture2DMultisampled;
			} else if (textureDescription.ArraySize > 1) {
				description.Dimension = DepthStencilViewDimension.Texture2DArray;
				description.Texture2DArray = new DepthStencilViewDescription.Texture2DArrayResource {
					ArraySize = textureDescription.ArraySize,
					FirstArraySlice = 0,
					MipSlice = 0,
				};
			} else {
				description.Dimension = DepthStencilViewDimension.Texture2D;
				description.Texture2D = new DepthStencilViewDescription.Texture2DResource { MipSlice = 0 };
			}
			return description;
		}

		/// <summary>
		/// A view that writes depth and stencil
		/// </summary>
		public static Texture2dDepthView Default(DepthStencil2d depthStencil)
		{
			var description = Describe(depthStencil, DepthStencilViewFlags.None);
			return new Texture2dDepthView(depthStencil, depthStencil.ResourceTracker, ref description);
		}

		/// <summary>
		/// A view that writes depth and stencil of one face
		/// </summary>
		public static Texture2dDepthView Default(DepthStencilCube depthStencil, int sliceIndex)
		{
			var description = Describe(depthStencil, DepthStencilViewFlags.None);
			description.Texture2DArray.FirstArraySlice = sliceIndex;
			description.Texture2DArray.ArraySize = 1;
			return new Texture2dDepthView(depthStencil, depthStencil.ResourceTracker, ref description);
		}

		/// <summary>
		/// A view that only reads depth, and stencil where the format has one, so the texture can be
		/// bound to a shader at the same time
		/// </summary>
		public static Texture2dDepthView Readonly(DepthStencil2d depthStencil)
		{
			Texture2D texture = depthStencil;
			var flags = DepthStencilViewFlags.ReadOnlyDepth;
			if (texture.Description.Format.GetDepthViewFormat().HasStencil())
				flags |= DepthStencilViewFlags.ReadOnlyStencil;

			var description = Describe(texture, flags);
			return new Texture2dDepthView(texture, depthStencil.ResourceTracker, ref description);
		}
		#endregion

		/// <summary>
		/// Converts a depth view to a <see cref="SharpDX.Direct3D11.DepthStencilView"/>
		/// </summary>
		public static implicit operator DepthStencilView(Texture2dDepthView depthView)
		{
			return depthView == null ? null : depthView.view;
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
