/*
 * Owns a DXGI swap chain for a Windows Forms control and exposes its back buffer three ways: as a
 * Direct3D texture, as a render target view and as a Direct2D target bitmap on the given device
 * context. The constructor creates the swap chain, then the views, and then subscribes to the
 * control's Resize event. On resize the views are released, the buffers are resized to the new
 * client area and the views are created again. AttachTarget points the Direct2D context at the
 * back buffer, and Present shows the frame. Dispose unsubscribes and releases the views and the
 * swap chain once.
 */
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Windows.Forms;
using Device = SharpDX.Direct3D11.Device;
using Resource = SharpDX.Direct3D11.Resource;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// DXGI swapchain render surface
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SwapchainRenderTarget : IDisposable
    {
        /// <summary>
        /// The factory, device, control and Direct2D context belong to the caller and are not
        /// disposed here; only the swap chain and the views below are released by this class.
        /// </summary>
        private readonly SharpDX.DXGI.Factory dxgiFactory;
        private readonly Device device;
        private readonly Control control;
        private readonly SharpDX.Direct2D1.DeviceContext deviceContext;

        // SwapChain
        private SharpDX.DXGI.SwapChain swapchain;

        // DXGI surface
        private SharpDX.Direct3D11.Texture2D swapchainTexture;
        /// <summary>
        /// The texture, this view, the surface and the bitmap all wrap the current back buffer and
        /// must be released before the buffers can be resized.
        /// </summary>
        private SharpDX.Direct3D11.RenderTargetView swapchainRenderView;
        private SharpDX.DXGI.Surface swapchainSurface;
        private SharpDX.Direct2D1.Bitmap1 swapchainBitmap;

        /// <summary>
        /// Get direct3d texture
        /// </summary>
        public Texture2D Texture
        {
            get { return swapchainTexture; }
        }

        /// <summary>
        /// Get direct3d render view
        /// </summary>
        public RenderTargetView RenderView
        {
            get { return swapchainRenderView; }
        }

        /// <summary>
        /// Get direct2d target surface
        /// </summary>
        public SharpDX.Direct2D1.Bitmap1 SurfaceBitmap
        {
            get { return swapchainBitmap; }
        }

        /// <summary>
        /// Create an instance
        /// </summary>
        /// <param name="dxgiFactory">DXGI factory instance</param>
        /// <param name="device">Direct3D device instance</param>
        /// <param name="control">WinForms control instance</param>
        /// <param name="deviceContext">Direct2D device context</param>
        /// <param name="flipSequential">Use a flip swap effect instead of discard</param>
        public SwapchainRenderTarget(SharpDX.DXGI.Factory dxgiFactory, Device device, Control control, SharpDX.Direct2D1.DeviceContext deviceContext, bool flipSequential)
        {
            if (dxgiFactory == null) { throw new ArgumentNullException("dxgiFactory"); }
            if (device == null) { throw new ArgumentNullException("device"); }
            if (control == null) { throw new ArgumentNullException("control"); }
            if (deviceContext == null) { throw new ArgumentNullException("deviceContext"); }
            // Direct2D can draw onto a Direct3D surface only when the device was created with BGRA
            // support, so a device without that flag is rejected up front.
            if (!device.CreationFlags.HasFlag(DeviceCreationFlags.BgraSupport))
            {
                throw new ArgumentException("device", "Device should have bgra support flag to allow render target interop");
            }

            this.dxgiFactory = dxgiFactory;
            this.device = device;
            this.control = control;
            this.deviceContext = deviceContext;

            // The swap chain must exist before CreateViews, which reads its first buffer.
            CreateSwapchain(flipSequential);
            CreateViews();

            // The handler is removed in Dispose, so the control stops holding this instance then.
            this.control.Resize += ControlResized;
        }

        private void ControlResized(object sender, EventArgs e)
        {
            // recreate views
            Resize();
        }

        /// <summary>
        /// Set display target
        /// </summary>
        public void AttachTarget()
        {
            // Resetting the transform to identity makes drawing start in plain device-independent
            // pixels, whatever transform was left on the shared context.
            this.deviceContext.Target = swapchainBitmap;
            this.deviceContext.Transform = Matrix3x2.Identity;
        }

        /// <summary>
        ///  Clear target
        /// </summary>
        public void DetachTarget()
        {
            // Clearing the target drops the context's hold on the bitmap; DisposeViews does the
            // same before a resize.
            this.deviceContext.Target = null;
        }

        /// <summary>
        /// Swap buffers to present current frame
        /// </summary>
        public void Present(bool verticalSync)
        {
            // A sync interval of 1 waits for the next vertical blank; 0 presents at once.
            swapchain.Present(verticalSync ? 1 : 0, PresentFlags.None);
        }

        /// <summary>
        /// Disposing
        /// </summary>
        public void Dispose()
        {
            // The null check makes a second Dispose a no-op. The Resize handler is removed first,
            // so a later resize cannot reach released views.
            if (swapchain != null)
            {
                this.control.Resize -= ControlResized;
                DisposeViews();
                swapchain.Dispose();
                swapchain = null;
            }
        }

        /// <summary>
        /// DXGI will not resize while any view of a back buffer is alive, which is why views are
        /// released before ResizeBuffers and created again after it. Zero count, zero width and
        /// height and Format.Unknown keep the current buffer count and format and take the size
        /// from the window's client area.
        /// </summary>
        private void Resize()
        {
            // dispose views
            DisposeViews();

            // resize buffers to fit window
            this.swapchain.ResizeBuffers(0, 0, 0, Format.Unknown, SwapChainFlags.None);

            // recreate buffers
            CreateViews();
        }

        private void CreateSwapchain(bool flipSequential)
        {
            // Two windowed BGRA buffers, the same format as the Direct2D bitmap, sized to the
            // client area at creation, with refresh rate 60/1 and one sample at quality 0. A true
            // flipSequential selects FlipDiscard and false selects Discard.
            var swapchainDesc = new SwapChainDescription()
            {
                BufferCount = 2,
                ModeDescription = new ModeDescription(this.control.ClientSize.Width, this.control.ClientSize.Height, new SharpDX.DXGI.Rational(60, 1), Format.B8G8R8A8_UNorm),
                IsWindowed = true,
                OutputHandle = this.control.Handle,
                SampleDescription = new SampleDescription(1, 0),
                SwapEffect = flipSequential ? SwapEffect.FlipDiscard : SwapEffect.Discard,
                Usage = Usage.RenderTargetOutput,
            };

            this.swapchain = new SwapChain(this.dxgiFactory, this.device, swapchainDesc);
        }

        /// <summary>
        /// Wraps back buffer 0 in turn as a texture, a render target view, a DXGI surface and a
        /// Direct2D bitmap on that surface; the bitmap is what AttachTarget sets as the target.
        /// </summary>
        private void CreateViews()
        {
            // get texture from swapchain
            this.swapchainTexture = SharpDX.Direct3D11.Resource.FromSwapChain<SharpDX.Direct3D11.Texture2D>(this.swapchain, 0);

            // create render target view
            this.swapchainRenderView = new SharpDX.Direct3D11.RenderTargetView(this.device, this.swapchainTexture);

            // get backbuffer as a dxgi surface
            this.swapchainSurface = this.swapchainTexture.QueryInterface<SharpDX.DXGI.Surface>();

            // create target bitmap from swapchain surface
            var swapchainBitmapProperties = new BitmapProperties1()
            {
                BitmapOptions = BitmapOptions.Target | BitmapOptions.CannotDraw,
                PixelFormat = new SharpDX.Direct2D1.PixelFormat(Format.B8G8R8A8_UNorm, SharpDX.Direct2D1.AlphaMode.Ignore),
                DpiX = 96,
                DpiY = 96,
            };

            // Target with CannotDraw lets Direct2D render into the bitmap but not use it as a
            // source image. At 96 DPI one device-independent pixel is one physical pixel, and
            // AlphaMode.Ignore treats the back buffer as opaque.
            this.swapchainBitmap = new Bitmap1(this.deviceContext, this.swapchainSurface, swapchainBitmapProperties);
        }

        private void DisposeViews()
        {
            // ClearState unbinds the render target view from the Direct3D pipeline and Flush sends
            // pending work. Clearing the Direct2D target drops its reference, so nothing holds the
            // back buffer when ResizeBuffers runs.
            this.device.ImmediateContext.ClearState();
            this.device.ImmediateContext.Flush();
            this.deviceContext.Target = null;
            this.swapchainRenderView.Dispose();
            this.swapchainTexture.Dispose();
            this.swapchainBitmap.Dispose();
            this.swapchainSurface.Dispose();
        }
    }
}
