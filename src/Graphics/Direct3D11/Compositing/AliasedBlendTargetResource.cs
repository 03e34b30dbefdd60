/*
 * Keeps three typed views over one single-mip texture created with the typeless RGBA8 format, so
 * the same memory can be sampled, rendered to and bound for unordered access. Only the views are
 * kept: the RenderTarget2d wrapper is disposed when the constructor's using block ends, and
 * Dispose releases the three views.
 */
using SharpDX;
using SharpDX.DXGI;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
[ComVisible(false)]
public class AliasedBlendTargetResource : IDisposable
{
	private Texture2dReadView readView;
	private Texture2dRenderView renderView;
	private Texture2dUnorderedView unorderedView;

	public Size2 Size
	{ get { return renderView.Size; } }

	public Texture2dRenderView RenderView
	{
		get
		{
			return renderView;
		}
	}

	public Texture2dReadView ShaderView
	{
		get
		{
			return readView;
		}
	}

	public Texture2dUnorderedView UnorderedView
	{
		get
		{
			return unorderedView;
		}
	}


	public AliasedBlendTargetResource(Direct3D11GraphicsDevice graphicsDevice, Size2 size)
	{
		using (var rt = RenderTarget2d.SingleMip(graphicsDevice, size, Format.R8G8B8A8_Typeless, true))
		{
			readView = rt.AcquireReadView(Format.R8G8B8A8_UNorm);
			renderView = rt.AcquireRenderView(Format.R8G8B8A8_UNorm);
			// R32_UInt has the same 32 bits per texel as RGBA8, so each pixel reads as one
			// unsigned integer.
			unorderedView = rt.AcquireUnorderedView(Format.R32_UInt);
		}
	}

	public void Dispose()
	{
		readView.Dispose();
		renderView.Dispose();
		unorderedView.Dispose();
	}
}
}
