/*
 * Holds a Direct2D factory, a device built on a DXGI device, and one device context, and lets
 * callers point that context at bitmaps made from DXGI surfaces. A caller creates a bitmap with
 * CreateBitmap, attaches it with AttachTarget, draws through DeviceContext and then calls
 * DetachTarget. Dispose releases the context before the device; the factory is not disposed here,
 * whichever constructor supplied it.
 */
using System;
using Sn = System.Numerics;
using SharpDX.Direct2D1;
using SharpDX.DXGI;
using SharpDX;
using System.Runtime.InteropServices;
using SharpDX.Windows;
using SharpDX.Direct3D;
using Device = SharpDX.Direct2D1.Device;
using Factory = SharpDX.Direct2D1.Factory;
using Factory1 = SharpDX.Direct2D1.Factory1;
using DWFactory = SharpDX.DirectWrite.Factory;
using AlphaMode = SharpDX.Direct2D1.AlphaMode;

namespace SeldaVik.Graphics.Direct2D
{
    [ComVisible(false)]
    public class Direct2DRenderContext : IDisposable
    {
        readonly Factory1 d2dFactory;
        Device d2dDevice;
        DeviceContext d2dDeviceContext;

        public Factory1 Factory { get { return this.d2dFactory; } }
        public Device Devide { get { return this.d2dDevice; } }

        public Direct2DRenderContext(SharpDX.DXGI.Device dxgiDevice)
        {
            this.d2dFactory = new Factory1();
            this.d2dDevice = new Device(this.d2dFactory, dxgiDevice);
            this.d2dDeviceContext = new DeviceContext(d2dDevice, DeviceContextOptions.None);
        }

        public Direct2DRenderContext(Factory1 d2dFactory, SharpDX.DXGI.Device dxgiDevice)
        {
            this.d2dFactory = d2dFactory;
            this.d2dDevice = new Device(this.d2dFactory, dxgiDevice);
            this.d2dDeviceContext = new DeviceContext(d2dDevice, DeviceContextOptions.None);
        }

        public DeviceContext DeviceContext { get { return this.d2dDeviceContext; } }
        
        /// <summary>
        /// Target combined with CannotDraw makes the bitmap usable as a render target but not as a
        /// drawing source. At 192 DPI one device-independent unit covers two pixels. Without
        /// enableAlpha, the alpha channel is ignored rather than treated as premultiplied.
        /// </summary>
        public Bitmap1 CreateBitmap(Surface dxgiSurface, Format format = Format.B8G8R8A8_UNorm, bool enableAlpha = false)
        {
            var bitmapProperties = new BitmapProperties1()
            {
                BitmapOptions = BitmapOptions.Target | BitmapOptions.CannotDraw,
                PixelFormat = new PixelFormat(format, enableAlpha ? AlphaMode.Premultiplied : AlphaMode.Ignore),
                DpiX = 192,
                DpiY = 192
            };

            return new Bitmap1(this.d2dDeviceContext, dxgiSurface, bitmapProperties);
        }

        public void AttachTarget(Bitmap bitmap)
        {
            this.d2dDeviceContext.Target = bitmap;
        }

        public void DetachTarget()
        {
            this.d2dDeviceContext.Target = null;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.d2dDeviceContext);
            SeldaVik.Core.Utilities.SafeDispose(ref this.d2dDevice);
        }
    }
}
