using System;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using PixelFormat = SharpDX.Direct2D1.PixelFormat;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// Swap chain of a window whose back buffer is in BGRA format, so that it can be drawn into both
	/// with Direct3D (through RenderView and FrameBufferView) and with Direct2D (through SurfaceBitmap)
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class SwapchainWithDirect2DSupport : IDisposable
	{
		readonly Direct3D11GraphicsDevice graphicsDevice;
		readonly SharpDX.Direct2D1.DeviceContext d2dContext;
		SwapChain swapChain;
		Texture2D backBuffer;
		Texture2dRenderView renderView;
		FrameBufferView frameBufferView;
		Bitmap1 surfaceBitmap;

		public Texture2dRenderView RenderView { get { return this.renderView; } }
		public FrameBufferView FrameBufferView { get { return this.frameBufferView; } }
		public Bitmap1 SurfaceBitmap { get { return this.surfaceBitmap; } }

		/// <summary>
		/// Flip sequential keeps two buffers and is presented by the compositor; otherwise one buffer
		/// is discarded at each present.
		/// </summary>
		public SwapchainWithDirect2DSupport(Direct3D11GraphicsDevice graphicsDevice, IntPtr outputHandle, SharpDX.Direct2D1.DeviceContext d2dContext, bool flipSequential)
		{
			this.graphicsDevice = graphicsDevice;
			this.d2dContext = d2dContext;

			var device = (SharpDX.Direct3D11.Device)graphicsDevice;
			var description = new SwapChainDescription {
				BufferCount = flipSequential ? 2 : 1,
				ModeDescription = new ModeDescription(0, 0, new Rational(60, 1), Format.B8G8R8A8_UNorm),
				IsWindowed = true,
				OutputHandle = outputHandle,
				SampleDescription = new SampleDescription(1, 0),
				SwapEffect = flipSequential ? SwapEffect.FlipSequential : SwapEffect.Discard,
				Usage = Usage.RenderTargetOutput,
			};

			using (var dxgiDevice = device.QueryInterface<SharpDX.DXGI.Device>())
			using (var adapter = dxgiDevice.Adapter)
			using (var factory = adapter.GetParent<SharpDX.DXGI.Factory>())
			{
				this.swapChain = new SwapChain(factory, device, description);
				// Alt+Enter is left to the window, which handles full screen itself.
				factory.MakeWindowAssociation(outputHandle, WindowAssociationFlags.IgnoreAll);
			}

			CreateViews();
		}

		void CreateViews()
		{
			this.backBuffer = SharpDX.Direct3D11.Resource.FromSwapChain<Texture2D>(this.swapChain, 0);
			this.renderView = new Texture2dRenderView(this.backBuffer, this.graphicsDevice.ResourceFactory.ResourceTracker);
			this.frameBufferView = FrameBufferView.FromRenderViews(this.renderView);

			if (this.d2dContext != null)
			{
				using (var surface = this.backBuffer.QueryInterface<Surface>())
				{
					var properties = new BitmapProperties1(
						new PixelFormat(Format.B8G8R8A8_UNorm, SharpDX.Direct2D1.AlphaMode.Premultiplied),
						96.0f, 96.0f,
						BitmapOptions.Target | BitmapOptions.CannotDraw);
					this.surfaceBitmap = new Bitmap1(this.d2dContext, surface, properties);
				}
			}
		}

		void ReleaseViews()
		{
			// Direct2D holds the back buffer while the bitmap is its target, which would make
			// ResizeBuffers fail.
			if (this.d2dContext != null && this.surfaceBitmap != null)
				this.d2dContext.Target = null;

			SeldaVik.Core.Utilities.SafeDispose(ref this.surfaceBitmap);
			SeldaVik.Core.Utilities.SafeDispose(ref this.renderView);
			SeldaVik.Core.Utilities.SafeDispose(ref this.backBuffer);
			this.frameBufferView = null;
		}

		/// <summary>
		/// Resizes the buffers to the window's client area and rebuilds the views over them, so
		/// views taken before a resize must not be used after it.
		/// </summary>
		public void Resize()
		{
			ReleaseViews();
			this.swapChain.ResizeBuffers(0, 0, 0, Format.Unknown, SwapChainFlags.None);
			CreateViews();
		}

		public void Present(bool verticalSync)
		{
			this.swapChain.Present(verticalSync ? 1 : 0, PresentFlags.None);
		}

		public void Dispose()
		{
			ReleaseViews();
			SeldaVik.Core.Utilities.SafeDispose(ref this.swapChain);
		}
	}
}
