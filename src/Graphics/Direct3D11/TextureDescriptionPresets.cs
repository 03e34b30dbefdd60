/*
 * Builds ready-made Direct3D 11 texture descriptions for 2d and 3d textures, each with one mip
 * level, no CPU access and no option flags. Factories such as RenderTarget3d and
 * ImmutableTexture3d take a preset and may adjust it, for example adding unordered access or
 * setting mip levels to zero, before creating the texture.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// Functions that provide basic descriptions of various flags found frequently
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class TextureDescriptionPresets
	{
		public static Texture2DDescription RenderTarget(Size2 size, Format format)
		{
			// Shader resource plus render target binding lets the texture be drawn into and then
			// sampled; one sample at quality 0 makes Texture2dReadView.WithFormat pick a plain
			// Texture2D view dimension.
			return new Texture2DDescription {
				ArraySize = 1,
				BindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget,
				CpuAccessFlags = CpuAccessFlags.None,
				Format = format,
				Height = size.Height,
				MipLevels = 1,
				OptionFlags = ResourceOptionFlags.None,
				SampleDescription = new SampleDescription(1, 0),
				Usage = ResourceUsage.Default,
				Width = size.Width,
			};
		}

		public static Texture2DDescription RenderTargetArray(Size2 size, int sliceCount, Format format)
		{
			// Same as RenderTarget but with sliceCount array slices; sliceCount is passed through
			// without any check here.
			return new Texture2DDescription {
				ArraySize = sliceCount,
				BindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget,
				CpuAccessFlags = CpuAccessFlags.None,
				Format = format,
				Height = size.Height,
				MipLevels = 1,
				OptionFlags = ResourceOptionFlags.None,
				SampleDescription = new SampleDescription(1, 0),
				Usage = ResourceUsage.Default,
				Width = size.Width,
			};
		}

		public static Texture2DDescription Immutable(Size2 size, Format format)
		{
			// Immutable usage means the content must be supplied when the texture is created and
			// cannot be changed later, so only shader resource binding is set.
			return new Texture2DDescription {
				ArraySize = 1,
				BindFlags = BindFlags.ShaderResource,
				CpuAccessFlags = CpuAccessFlags.None,
				Format = format,
				Height = size.Height,
				MipLevels = 1,
				OptionFlags = ResourceOptionFlags.None,
				SampleDescription = new SampleDescription(1, 0),
				Usage = ResourceUsage.Immutable,
				Width = size.Width,
			};
		}

		public static Texture3DDescription RenderTargetVolume(Size2 size, int depth, Format format)
		{
			// 3d descriptions have no array size or sample description; RenderTarget3d checks that
			// width, height and depth are positive before calling this.
			return new Texture3DDescription {
				Depth = depth,
				BindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget,
				CpuAccessFlags = CpuAccessFlags.None,
				Format = format,
				Height = size.Height,
				MipLevels = 1,
				OptionFlags = ResourceOptionFlags.None,
				Usage = ResourceUsage.Default,
				Width = size.Width,
			};
		}

		public static Texture3DDescription ComputeOnlyWriteVolume(Size2 size, int depth, Format format)
		{
			// Unordered access replaces render target binding, so the volume is written by compute
			// shaders and read as a shader resource.
			return new Texture3DDescription {
				Depth = depth,
				BindFlags = BindFlags.ShaderResource | BindFlags.UnorderedAccess,
				CpuAccessFlags = CpuAccessFlags.None,
				Format = format,
				Height = size.Height,
				MipLevels = 1,
				OptionFlags = ResourceOptionFlags.None,
				Usage = ResourceUsage.Default,
				Width = size.Width,
			};
		}

		public static Texture3DDescription Immutable3d(Int3 size, Format format)
		{
			// Maps Int3 X, Y and Z to width, height and depth; ImmutableTexture3d.SingleArray
			// passes its size here without checking it.
			return new Texture3DDescription {
				BindFlags = BindFlags.ShaderResource,
				CpuAccessFlags = CpuAccessFlags.None,
				Format = format,
				Height = size.Y,
				MipLevels = 1,
				OptionFlags = ResourceOptionFlags.None,
				Usage = ResourceUsage.Immutable,
				Width = size.X,
				Depth = size.Z,
			};
		}
	}
}
