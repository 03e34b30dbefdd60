using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// Texture object that can be bound as a render target or be mapped by the CPU
	/// </summary>
	/// <remarks>
	/// Only one mip level can ever be mapped. See also <see cref="ImmutableTexture3d" />.
	/// </remarks>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class RenderTarget3d : IDisposable
	{
		#region Fields
		readonly ResourceTracker resourceTracker;
		private Texture3D texture;
		private Size2 size;
		private int depth;
		private Format format;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the resource tracker that has acquired this render target
		/// </summary>
		internal ResourceTracker ResourceTracker
		{
			get { return this.resourceTracker; }
		}

		/// <summary>
		/// Gets the size of the texture
		/// </summary>
		public Size2 Size
		{
			get { return this.size; }
		}

		/// <summary>
		/// Gets the depth of the texture
		/// </summary>
		public int Depth
		{
			get { return this.depth; }
		}

		/// <summary>
		/// Gets the format of each texture pixel
		/// </summary>
		public Format Format
		{
			get { return this.format; }
		}

		/// <summary>
		/// Gets the number of mipmap levels in this texture
		/// </summary>
		public int MipLevelCount
		{
			get { return this.texture.Description.MipLevels; }
		}

		/// <summary>
		/// States whether this texture can ba used as an unordered access output
		/// </summary>
		public bool IsComputeVisible
		{
			get { return this.texture.Description.BindFlags.HasFlag(BindFlags.UnorderedAccess); }
		}
		#endregion

		#region Construction
		private RenderTarget3d(SharpDX.Direct3D11.Device device, ResourceTracker resourceTracker, Texture3DDescription desc)
		{
			this.texture = new Texture3D(device, desc);
			// Cached when constructed, so Size, Depth and Format do not query the native
			// description each time.
			this.size = new Size2(desc.Width, desc.Height);
			this.depth = desc.Depth;
			this.format = desc.Format;
			this.resourceTracker = resourceTracker;
			// If texture creation throws, nothing is registered and the instance is never
			// returned.
			this.resourceTracker.Register(this.texture);
		}

		/// <summary>
		/// Catches non-positive sizes with clear exceptions before the driver rejects the
		/// description.
		/// </summary>
		private static void Validate(SharpDX.Direct3D11.Device device, Size2 size, int depth)
		{
			if (device == null) { throw new ArgumentNullException("device"); }
			if (size.Width <= 0) { throw new ArgumentOutOfRangeException("width", "Must be greater than 0"); }
			if (size.Height <= 0) { throw new ArgumentOutOfRangeException("height", "Must be greater than 0"); }
			if (depth <= 0) { throw new ArgumentOutOfRangeException("depth", "Must be greater than 0"); }
		}

		/// <summary>
		/// Creates a render target with a single full mip level and optionally allows UAV use
		/// </summary>
		/// <param name="device">The device to create a texture with</param>
		/// <param name="resourceTracker">The resource tarcker to register this resource under</param>
		/// <param name="size">The size of the texture</param>
		/// <param name="format">The pixel format fo the texture</param>
		/// <param name="allowUavAccess">If true, the texture can be used as an unordered access output for compute shaders</param>
		/// <returns>A new instance over the newly acquired texture</returns>
		public static RenderTarget3d SingleMip(SharpDX.Direct3D11.Device device, ResourceTracker resourceTracker, Size2 size, int depth,
		                                       Format format = Format.R8G8B8A8_UNorm, bool allowUavAccess = false)
		{
			Validate(device, size, depth);
			var desc = TextureDescriptionPresets.RenderTargetVolume(size, depth, format);
			if (allowUavAccess) { desc.BindFlags |= BindFlags.UnorderedAccess; }
			return new RenderTarget3d(device, resourceTracker, desc);
		}

		/// <summary>
		/// Creates a render target that contains all mip levels and automatically generates them
		/// </summary>
		/// <param name="device">The device to create a texture with</param>
		/// <param name="resourceTracker">The resource tarcker to register this resource under</param>
		/// <param name="size">The size of the texture</param>
		/// <param name="format">The pixel format fo the texture</param>
		/// <param name="allowUavAccess">If true, the texture can be used as an unordered access output for compute shaders</param>
		/// <returns>A new instance over the newly acquired texture</returns>
		/// <remarks>
		/// If <paramref name="allowUavAccess" /> is specified, the texture CANNOT be generated using hardware.
		/// This setup is also not available on deprecated render profiles.
		/// </remarks>
		public static RenderTarget3d WithFullMip(SharpDX.Direct3D11.Device device, ResourceTracker resourceTracker, Size2 size, int depth,
		                                         Format format = Format.R8G8B8A8_UNorm, bool allowUavAccess = false)
		{
			Validate(device, size, depth);
			var desc = TextureDescriptionPresets.RenderTargetVolume(size, depth, format);
			if (allowUavAccess) { desc.BindFlags |= BindFlags.UnorderedAccess; }
			// A mip count of 0 allocates the full chain. For example, a 64x64 volume at depth 16
			// gets 7 levels, down to 1x1x1.
			desc.MipLevels = 0;
			// GenerateMipMaps requires both RenderTarget and ShaderResource bind flags, and the
			// RenderTargetVolume preset sets both.
			desc.OptionFlags = ResourceOptionFlags.GenerateMipMaps;
			return new RenderTarget3d(device, resourceTracker, desc);
		}
		#endregion

		/// <summary>
		/// Gets the texture object
		/// </summary>
		public static implicit operator Texture3D(RenderTarget3d renderTarget)
		{
			return renderTarget.texture;
		}
		#region IDisposable

		public void Dispose()
		{
			// The texture is unregistered before it is released, in the same order as the view
			// wrappers use.
			this.resourceTracker.UnRegister(this.texture);
			SeldaVik.Core.Utilities.SafeDispose(ref this.texture);
		}
		#endregion
	}
}
