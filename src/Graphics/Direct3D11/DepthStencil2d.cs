using System;
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Represents a 2d depth stencil buffer.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DepthStencil2d : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        private Texture2D texture;

        /// <summary>
        /// Gets the underlying <c>Texture2D</c>.
        /// </summary>
        public global::SharpDX.Direct3D11.Texture2D Texture
        {
            get
            {
                return texture;
            }
        }

        internal ResourceTracker ResourceTracker
        {
            get => resourceTracker;
        }

        /// <summary>
        /// The texture is registered with the tracker under an empty name, and Dispose unregisters
        /// it before releasing it, so the tracker sees every texture this class owns for its whole
        /// lifetime.
        /// </summary>
        private DepthStencil2d(Device device, ResourceTracker resourceTracker, Texture2DDescription desc)
        {
            this.texture = new Texture2D(device, desc);
            this.resourceTracker = resourceTracker;
            this.resourceTracker.Register(this.texture, "");
        }
        /// <summary>
        /// Copies size, array size, mip and sample settings from the source texture, but always
        /// replaces the binding, CPU access, usage and format. Only the description is reused: a
        /// new texture is created and the source texture is neither wrapped nor written to.
        /// </summary>
        private static DepthStencil2d FromTexture(Texture2D texture, ResourceTracker resourceTracker, Format depthFormat, bool allowRead)
        {
            if (texture is null)
            {
                throw new ArgumentNullException(nameof(texture));
            }

            var desc = texture.Description;
            // This assignment discards any bind flags the source texture had, so the new texture
            // is bound for depth only, plus shader reads when allowRead is set.
            desc.BindFlags = BindFlags.DepthStencil;
            desc.CpuAccessFlags = CpuAccessFlags.None;
            desc.Usage = ResourceUsage.Default;
            // For readable buffers the format is the typeless one passed in, because one resource
            // must later be viewed both as depth and as a shader input with different concrete
            // formats.
            desc.Format = depthFormat;

            if (allowRead)
            {
                desc.BindFlags |= BindFlags.ShaderResource;
            }

            return new DepthStencil2d(texture.Device, resourceTracker, desc);
        }

        /// <summary>
        /// Create a new depth stencil texture that you can write to and then use as a shader resource after.
        /// </summary>
        public static DepthStencil2d CreateReadWrite(Device device, ResourceTracker resourceTracker, Size2 size, TypelessDepthFormat depthFormat)
        {
            var desc = new Texture2DDescription()
            {
                ArraySize = 1,
                BindFlags = BindFlags.ShaderResource | BindFlags.DepthStencil,
                CpuAccessFlags = CpuAccessFlags.None,
                Format = (Format)depthFormat,
                Height = size.Height,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Default,
                Width = size.Width,
            };

            return new DepthStencil2d(device, resourceTracker, desc);
        }

        /// <summary>
        /// Same as CreateReadWrite but multisampled. The typeless format is derived here from a
        /// concrete DepthFormat instead of being passed in.
        /// </summary>
        public static DepthStencil2d CreateReadWriteMsaa(Device device, ResourceTracker resourceTracker, Size2 size, DepthFormat depthFormat, Core.Graphics.MsaaSampleCount sampleCount)
        {
            var desc = new Texture2DDescription()
            {
                ArraySize = 1,
                BindFlags = BindFlags.ShaderResource | BindFlags.DepthStencil,
                CpuAccessFlags = CpuAccessFlags.None,
                //NOTE: This used to be just the "depthFormat" value, but the Nsight graphics debugger kept complaining 
                //that the format was incompatible with multisampling.  
                //Setting it to a general "typeless" format fixes that.  
                //Leaving this note here just in case i need to discover a reason why a typeless format causes problems.
                Format = (Format)depthFormat.GetTypelessFormat(),
                Height = size.Height,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                SampleDescription = new SampleDescription((int)sampleCount, 0),
                Usage = ResourceUsage.Default,
                Width = size.Width,
            };

            return new DepthStencil2d(device, resourceTracker, desc);
        }

        /// <summary>
        /// Create a new depth texture that you can write to but never need to read back from in a shader.
        /// </summary>
        public static DepthStencil2d CreateWriteOnly(Device device, ResourceTracker resourceTracker, Size2 size, DepthFormat depthFormat, Core.Graphics.MsaaSampleCount sampleCount)
        {
            var desc = new Texture2DDescription()
            {
                ArraySize = 1,
                BindFlags = BindFlags.DepthStencil,
                CpuAccessFlags = CpuAccessFlags.None,
                //NOTE: This used to be just the "depthFormat" value, but the Nsight graphics debugger kept complaining 
                //that the format was incompatible with multisampling.  
                //Setting it to a general "typeless" format fixes that.  
                //Leaving this note here just in case i need to discover a reason why a typeless format causes problems.
                Format = (Format)depthFormat.GetTypelessFormat(),
                Height = size.Height,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                SampleDescription = new SampleDescription((int)sampleCount, 0),
                Usage = ResourceUsage.Default,
                Width = size.Width,
            };

            return new DepthStencil2d(device, resourceTracker, desc);
        }

        /// <summary>
        /// Creates a <see cref="DepthStencil2d"/> for a presexisting texture that will allow you to write to it and, after
        /// it becomes unboud to the output stage and you've finished writing to it, you can then read back from it in 
        /// a shader.
        /// </summary>
        public static DepthStencil2d FromTextureReadWrite(Texture2D texture, ResourceTracker resourceTracker, TypelessDepthFormat depthFormat = TypelessDepthFormat.d24s8)
        {
            return FromTexture(texture, resourceTracker, (Format)depthFormat, allowRead: true);
        }

        /// <summary>
        /// Creates a <see cref="DepthStencil2d"/> for a presexisting texture that will allow you to write to it but you
        /// will never be able to read back from this texture in a shader.
        /// </summary>
        public static DepthStencil2d FromTextureWriteOnly(Texture2D texture, ResourceTracker resourceTracker, DepthFormat depthFormat = DepthFormat.d24s8)
        {
            return FromTexture(texture, resourceTracker, (Format)depthFormat, allowRead: false);
        }

        /// <summary>
        /// Provide easy access to the underlying <c>Texture2D</c>.
        /// </summary>
        public static implicit operator Texture2D(DepthStencil2d depthStencil)
        {
            return depthStencil.texture;
        }

        /// <summary>
        /// Unregisters before disposing, so the tracker is told while the texture object is still
        /// live. SafeDispose is given the field by reference.
        /// </summary>
        public void Dispose()
        {
            resourceTracker.UnRegister(texture);
            Core.Utilities.SafeDispose(ref texture);
        }
    }
}
