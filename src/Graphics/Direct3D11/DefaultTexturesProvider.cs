/*
 * Creates two immutable 1x1 textures, one white and one black, once at construction and hands them
 * out as read views. Both go through CreatePixel, which supplies a single 32-bit pixel when the
 * texture is created; Dispose releases both views.
 */
using System;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;
using Resource = SharpDX.Direct3D11.Resource;
using Utilities = SeldaVik.Core.Utilities;


namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Owns the white and black read views and releases them in Dispose; callers borrow them and
    /// must not dispose them.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DefaultTexturesProvider : IDisposable
    {
        private Texture2dReadView whiteTexture;
        private Texture2dReadView blackTexture;

        public Texture2dReadView WhiteTexture { get { return whiteTexture; } }
        public Texture2dReadView BlackTexture { get { return blackTexture; } }

        /// <summary>
        /// Both textures are a single opaque pixel.
        /// </summary>
        public DefaultTexturesProvider(Device device, ResourceTracker resourceTracker)
        {
            this.whiteTexture = CreatePixel(device, resourceTracker, 0xFFFFFFFF);
            // The uint is stored little-endian, so 0xFF000000 lays out the bytes 00 00 00 FF,
            // which gives R=G=B=0 and alpha 255 in the R8G8B8A8 layout.
            this.blackTexture = CreatePixel(device, resourceTracker, 0xFF000000);
        }

        static Texture2dReadView CreatePixel(Device device, ResourceTracker resourceTracker, uint rgba)
        {
            // With immutable usage the pixel can only be supplied here, at creation, and cannot be
            // updated later.
            var description = new Texture2DDescription
            {
                Width = 1,
                Height = 1,
                ArraySize = 1,
                MipLevels = 1,
                Format = Format.R8G8B8A8_UNorm,
                BindFlags = BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Immutable,
            };
            // The pitch of 4 is one row holding one 4-byte pixel. The local texture is disposed
            // once it is wrapped, so the read view is expected to hold its own reference to it.
            using (var data = DataStream.Create(new[] { rgba }, true, false))
            using (var texture = new Texture2D(device, description, new DataRectangle(data.DataPointer, 4)))
                return new Texture2dReadView(texture, resourceTracker);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref whiteTexture);
            Utilities.SafeDispose(ref blackTexture);
        }
    }

}
