using System;
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Represents a cube depth stencil buffer.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DepthStencilCube : IDisposable
    {
        private Texture2D texture;
        private readonly ResourceTracker resourceTracker;

        internal ResourceTracker ResourceTracker
        {
            get => resourceTracker;
        }

        private DepthStencilCube(Device device, ResourceTracker resourceTracker, Texture2DDescription desc)
        {
            this.texture = new Texture2D(device, desc);
            this.resourceTracker = resourceTracker;
            this.resourceTracker.Register(this.texture, "");
        }
        /// <summary>
        /// Like DepthStencil2d.FromTexture, but it first requires the cube option on the source and
        /// forces a single mip level with the cube option on the new texture.
        /// </summary>
        private static DepthStencilCube FromTexture(Texture2D texture, ResourceTracker resourceTracker, Format depthFormat, bool allowRead)
        {
            if (texture is null)
            {
                throw new ArgumentNullException(nameof(texture));
            }

            // Checked before building the description, so a non-cube source throws here instead of
            // later when the new texture is created.
            if (!texture.Description.OptionFlags.HasFlag(ResourceOptionFlags.TextureCube))
            {
                throw new ArgumentNullException("this texture is not a cube texture");
            }

            var desc = texture.Description;
            desc.BindFlags = BindFlags.DepthStencil;
            desc.CpuAccessFlags = CpuAccessFlags.None;
            desc.Usage = ResourceUsage.Default;
            desc.Format = depthFormat;
            // Depth/stencil output uses only one mip, so mip levels are not copied from the
            // source.
            desc.MipLevels = 1;
            desc.OptionFlags = ResourceOptionFlags.TextureCube;

            if (allowRead)
            {
                desc.BindFlags |= BindFlags.ShaderResource;
            }

            return new DepthStencilCube(texture.Device, resourceTracker, desc);
        }

        /// <summary>
        /// Creates a <see cref="DepthStencilCube"/> for a presexisting texture that will allow you to write to it and, after
        /// it becomes unboud to the output stage and you've finished writing to it, you can then read back from it in 
        /// a shader.
        /// </summary>
        public static DepthStencilCube FromTextureReadWrite(Texture2D texture, ResourceTracker resourceTracker, TypelessDepthFormat depthFormat)
        {
            return FromTexture(texture, resourceTracker, (Format)depthFormat, allowRead: true);
        }

        /// <summary>
        /// Creates a <see cref="DepthStencilCube"/> for a presexisting texture that will allow you to write to it but you
        /// will never be able to read back from this texture in a shader.
        /// </summary>
        public static DepthStencilCube FromTextureWriteOnly(Texture2D texture, ResourceTracker resourceTracker, DepthFormat depthFormat)
        {
            return FromTexture(texture, resourceTracker, (Format)depthFormat, allowRead: false);
        }

        /// <summary>
        /// Provide easy access to the underlying <c>Texture2D</c>.
        /// </summary>
        public static implicit operator Texture2D(DepthStencilCube depthStencil)
        {
            return depthStencil.texture;
        }

        public void Dispose()
        {
            resourceTracker.UnRegister(texture);
            Core.Utilities.SafeDispose(ref texture);
        }
    }
}
