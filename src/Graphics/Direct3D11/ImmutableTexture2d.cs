/*
 * Wraps a Direct3D 11 texture whose contents are supplied once, at creation. The static factories
 * check the device and size, build a description from the shared immutable preset, and create the
 * texture with its initial data. Each texture is registered with the given ResourceTracker, and
 * Dispose unregisters and releases it. The texture is reached through the implicit conversion or
 * the read-view extension.
 */
using System;
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ImmutableTexture2d : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        private Texture2D texture;

        internal ResourceTracker ResourceTracker
        {
            get => resourceTracker;
        }
        /// <summary>
        /// The wrapper takes ownership of the texture it is given. Dispose unregisters and releases
        /// it, so the caller must not dispose the raw texture separately.
        /// </summary>
        private ImmutableTexture2d(Texture2D texture, ResourceTracker resourceTracker)
        {
            this.texture = texture;
            this.resourceTracker = resourceTracker;
            this.resourceTracker.Register(this.texture, "");
        }

        /// <summary>
        /// dataRectangle supplies the only subresource. Its pointer must stay valid until this call
        /// returns.
        /// </summary>
        public static ImmutableTexture2d SingleSlice(Device device, ResourceTracker resourceTracker, Size2 size, Format format, DataRectangle dataRectangle)
        {
            if (device is null)
            {
                throw new ArgumentNullException(nameof(device));
            }
            if (size.Width <= 0)
            {
                throw new ArgumentNullException(nameof(size), "Width must be greater than 0");
            }
            if (size.Height <= 0)
            {
                throw new ArgumentNullException(nameof(size), "Height must be greater than 0");
            }

            // Only the size and format come from the caller; everything else in the description is
            // the preset's.
            var desc = TextureDescriptionPresets.Immutable(size, format);

            return new ImmutableTexture2d(new Texture2D(device, desc, new DataRectangle[] { dataRectangle }), resourceTracker);
        }

        public static ImmutableTexture2d MultipleMips(Device device, ResourceTracker resourceTracker, Size2 size, Format format, params DataRectangle[] mipLevelsData)
        {
            if (device is null)
            {
                throw new ArgumentNullException(nameof(device));
            }
            if (size.Width <= 0)
            {
                throw new ArgumentNullException(nameof(size), "Width must be greater than 0");
            }
            if (size.Height <= 0)
            {
                throw new ArgumentNullException(nameof(size), "Height must be greater than 0");
            }

            var desc = TextureDescriptionPresets.Immutable(size, format);
            // Each rectangle supplies one mip level in order, so three rectangles give a texture
            // with three mip levels.
            desc.MipLevels = mipLevelsData.Length;

            return new ImmutableTexture2d(new Texture2D(device, desc, mipLevelsData), resourceTracker);
        }

        /// <summary>
        /// Provide easy access to the underlying <c>Texture2D</c>.
        /// </summary>
        public static implicit operator Texture2D(ImmutableTexture2d texture)
        {
            return texture.texture;
        }

        public void Dispose()
        {
            // The texture is unregistered before it is released, so the tracker never holds a
            // texture that has already been disposed.
            resourceTracker.UnRegister(texture);
            Core.Utilities.SafeDispose(ref texture);
        }
    }
}
