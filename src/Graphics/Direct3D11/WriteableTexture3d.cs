/*
 * Creates and owns a Direct3D 11 3D texture built from a preset description. The only public entry
 * is SingleMip, which checks device and dimensions before creating the texture and registering it
 * with a ResourceTracker. Size, depth and format are cached at construction, while mip count and
 * compute visibility are read from the live texture description. The implicit conversion to
 * Texture3D lets the extension methods build views over it. Dispose unregisters and releases the
 * texture.
 */
using System;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

using D3DBuffer = SharpDX.Direct3D11.Buffer;
using Format = SharpDX.DXGI.Format;
using Device = SharpDX.Direct3D11.Device;
using Utilities = SeldaVik.Core.Utilities;


namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// A normal resource that can be used for computer operations -can't be used in output rendering
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class WriteableTexture3d : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        private Texture3D texture;
        private Size2 size;
        private int depth;
        private Format format;

        internal ResourceTracker ResourceTracker { get { return resourceTracker; } }
        public Size2 Size { get { return size; } }
        public int Depth { get { return depth; } }
        public Int3 Size3 { get { return new Int3(size.Width, size.Height, depth); } }
        public Format Format { get { return format; } }
        public int MipLevelCount { get { return texture.Description.MipLevels; } }
        public bool IsComputeVisible { get { return texture.Description.BindFlags.HasFlag(BindFlags.UnorderedAccess); } }
        
        /// <summary>
        /// Registers the texture only after it is created, so a failed creation leaves nothing in
        /// the tracker.
        /// </summary>
        private WriteableTexture3d(Device device, ResourceTracker resourceTracker, Texture3DDescription desc)
        {
            this.texture = new Texture3D(device, desc);

            this.size = new Size2(desc.Width, desc.Height);
            this.depth = desc.Depth;
            this.format = desc.Format;
            this.resourceTracker = resourceTracker;
            this.resourceTracker.Register(texture);
        }

        /// <summary>
        /// Each dimension must be at least 1, and the device must not be null.
        /// </summary>
        private static void Validate(Device device, Size2 size, int depth)
        {
            if (device == null) throw new ArgumentNullException("device");

            if (size.Width <= 0) throw new ArgumentOutOfRangeException("width", "Must be greater than 0");
            if (size.Height <= 0) throw new ArgumentOutOfRangeException("height", "Must be greater than 0");
            if (depth <= 0) throw new ArgumentOutOfRangeException("depth", "Must be greater than 0");
        }

        /// <summary>
        /// A texture with one mip done for compute efficiency - the format of a texture must support both UAV writing and texture loading (this includes texture sampling)
        /// </summary>
        public static WriteableTexture3d SingleMip(Device device, ResourceTracker resourceTracker, Size2 size, int depth, Format format = Format.R8G8B8A8_UNorm)
        {
            // Validates before building the description, so bad input allocates nothing.
            Validate(device, size, depth);

            var desc = TextureDescriptionPresets.ComputeOnlyWriteVolume(
                size, depth, format);

            return new WriteableTexture3d(device, resourceTracker, desc);
        }

        /// <summary>
        /// Returns the owned texture itself. Views built from it take their own reference through
        /// QueryInterface.
        /// </summary>
        public static implicit operator Texture3D(WriteableTexture3d texture)
        {
            return texture.texture;
        }

        public void Dispose()
        {
            // Unregisters before releasing, matching the order used by the view classes.
            resourceTracker.UnRegister(texture);
            Utilities.SafeDispose(ref texture);
        }
    }
}
