/*
 * Three nodes each build one Direct3D 11 texture from their inputs on every Apply and keep only
 * its read view. Each Create first disposes the view from the previous call, then returns either a
 * new view or null when the input is empty or unusable. Colour spreads are packed as four 32-bit
 * floats per texel (16 bytes, matching R32G32B32A32_Float). A cross-shaped image is cut into six
 * square faces, which are copied into a cube render target whose mip chain is then built.
 */
using System;
using System.IO;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.DXGI;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter, System.Runtime.InteropServices.ComVisible(false)]
	public class ColorTexture1d : IDisposable
	{
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// Owned by this node: handed out to callers, but disposed on the next Create or on
		/// Dispose.
		/// </summary>
		private Texture1dReadView readView;

		public ColorTexture1d(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
		}

		[Metadata(
			"flt.library.graphics.direct3d11.textures.color1d",
			"ColorTexture1D", "Direct3D11", SubCategory = "",
			Author = "exampleauthor", Help = "")]
		[Operator(false)]
		[FlowControl("Apply", true)]
		public Texture1dReadView Create(Spread<Color4> data)
		{
			// Releasing the old view first means an empty spread yields null rather than the
			// previous texture.
			Dispose();

			if(data.SliceCount > 0)
			{
				// The spread's backing buffer is wrapped as the pixel data, and texture width
				// equals the slice count; for example, 8 colours give an 8-texel texture of 128
				// bytes.
				using(var stream = DataStream.Create(data.Buffer, canRead:true, canWrite: true))
					readView = graphicsDevice.ResourceFactory.CreateImmutableTexture1d(data.SliceCount, Format.R32G32B32A32_Float, stream);
			}
			return readView;
		}

		public void Dispose()
		{
			if(readView != null)
			{
				readView.Dispose();
				readView = null;
			}
		}
	}

	[ServiceImporter, System.Runtime.InteropServices.ComVisible(false)]
	public class ColorTexture2d : IDisposable
	{
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// Owned by this node and replaced on every Create.
		/// </summary>
		private Texture2dReadView readView;

		public ColorTexture2d(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
		}

		[Metadata(
			"flt.library.graphics.direct3d11.textures.color2d",
			"ColorTexture2D", "Direct3D11", SubCategory = "",
			Author = "exampleauthor", Help = "")]
		[Operator(false)]
		[FlowControl("Apply", true)]
		public Texture2dReadView Create(Spread<Color4> data, int width = 16, int height = 16)
		{
			Dispose();

			if(data.SliceCount > 0)
			{
				// The buffer holds width×height texels of 16 bytes each; with the 16×16 defaults
				// that is 256 texels and 4096 bytes.
				using(var stream = new DataStream(width * height * 16, canRead: true, canWrite: true))
				{
					int count = width * height;

					// Exactly width×height colours are read from the spread by index, regardless
					// of its slice count.
					for(int k = 0; k < count; k++)
						stream.Write(data[k]);
					stream.Position = 0;

					// Row pitch is width×16 bytes, e.g. 256 for width 16. The texture wrapper is
					// disposed once its read view is acquired, and the node keeps only the view.
					using(var texture = graphicsDevice.ResourceFactory.CreateImmutableTexture2d(new Size2(width, height), Format.R32G32B32A32_Float, new DataRectangle(stream.DataPointer, width * 16)))
						readView = texture.AcquireReadView();
				}
			}
			return readView;
		}

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref readView);
		}
	}

	[ServiceImporter, System.Runtime.InteropServices.ComVisible(false)]
	public class CubeCrossToCubeMap : IDisposable
	{
		/// <summary>
		/// Horizontal layouts are four faces wide and three tall; vertical layouts are three wide
		/// and four tall.
		/// </summary>
		public enum CubeCrossLayout { CrossVertical, CrossVerticalReverse, CrossHorizontal, CrossHorizontalReverse };

		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private Texture2dReadView readView;

		public CubeCrossToCubeMap(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
		}

		[Metadata(
			"flt.library.graphics.direct3d11.textures.crosstocube",
			"CrossToCube", "Direct3D11", SubCategory = "",
			Author = "exampleauthor", Help = "")]
		[Operator(false)]
		[FlowControl("Apply", true)]
		public Texture2dReadView Create(Texture2dReadView input, CubeCrossLayout layout)
		{
			Dispose();

			if(input != null)
			{
				int width;
				int height;

				// The face edge comes from dividing by the grid. A 1024×768 horizontal cross gives
				// 256×256 faces, while 1000×768 gives 250 and 256; those are not square, so null
				// is returned and no texture is held.
				if(layout == CubeCrossLayout.CrossHorizontal || layout == CubeCrossLayout.CrossHorizontalReverse)
				{
					width = input.Size.Width / 4;
					height = input.Size.Height / 3;
					if(width != height)
						return null;
				}
				else
				{
					width = input.Size.Width / 3;
					height = input.Size.Height / 4;
					if(width != height)
						return null;					
				}

				// The cube's edge is the face size, and it keeps the input's format.
				using(var target = graphicsDevice.ResourceFactory.CreateRenderTargetCube(width, input.Format, true))
				{
					// The view is taken before copying; the copies and mip generation below fill
					// the texture it refers to.
					readView = target.AcquireReadView();

					var sourceSize = new Size2(width, width);

					// Slices follow the Direct3D cube order +X, −X, +Y, −Y, +Z, −Z, and the
					// offsets are column then row in multiples of the face edge. Here +X comes
					// from cell (2,1), −X from (0,1), +Y from (1,0), −Y from (1,2), +Z from (1,1)
					// and −Z from (3,1).
					if(layout == CubeCrossLayout.CrossHorizontal)
					{
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width * 2, width, sourceSize, target.ParentTexture, 0);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, 0, width, sourceSize, target.ParentTexture, 1);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width, 0, sourceSize, target.ParentTexture, 2);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width, width * 2, sourceSize, target.ParentTexture, 3);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width, width, sourceSize, target.ParentTexture, 4);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width * 3, width, sourceSize, target.ParentTexture, 5);
					}
					else if(layout == CubeCrossLayout.CrossHorizontalReverse)
					{
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width * 3, width, sourceSize, target.ParentTexture, 0);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width, width, sourceSize, target.ParentTexture, 1);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width * 2, 0, sourceSize, target.ParentTexture, 2);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width * 2, width * 2, sourceSize, target.ParentTexture, 3);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, 0, width, sourceSize, target.ParentTexture, 4);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width * 2, width, sourceSize, target.ParentTexture, 5);
					}
					else if(layout == CubeCrossLayout.CrossVertical)
					{
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width * 2, width * 2, sourceSize, target.ParentTexture, 0);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, 0, width * 2, sourceSize, target.ParentTexture, 1);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width, width, sourceSize, target.ParentTexture, 2);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width, width * 3, sourceSize, target.ParentTexture, 3);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width, width * 2, sourceSize, target.ParentTexture, 4);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width, 0, sourceSize, target.ParentTexture, 5);
					}
					else if(layout == CubeCrossLayout.CrossVerticalReverse)
					{
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width * 2, width, sourceSize, target.ParentTexture, 0);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, 0, width, sourceSize, target.ParentTexture, 1);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width, 0, sourceSize, target.ParentTexture, 2);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width, width * 2, sourceSize, target.ParentTexture, 3);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width, width, sourceSize, target.ParentTexture, 4);
						graphicsDevice.GraphicsContext.CopyTextureRegionToSlice(input.ParentTexture, width, width * 3, sourceSize, target.ParentTexture, 5);
					}

					// Mips are built only after all six faces are copied, so every level is
					// derived from the filled cube.
					graphicsDevice.GraphicsContext.BuildMipChain(readView);
				}
			}

			return readView;
		}

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref readView);
		}
	}
}
