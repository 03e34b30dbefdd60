using System;
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Represents a 2d render target which may or may not be readable from shaders.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class RenderTarget2d : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        private Texture2D texture;
        private Size2 size;
        private Core.Graphics.MsaaSampleCount sampleCount;
        private Format format;
        private int sliceCount;

        internal ResourceTracker ResourceTracker
        {
            get => resourceTracker;
        }

        /// <summary>
        /// The dimensions in pixels of this <see cref="RenderTarget2d"/>.
        /// </summary>
        public Size2 Size => size;

        /// <summary>
        /// Get the total number array slices that this <see cref="RenderTarget2d"/> has.
        /// </summary>
        public int SliceCount => sliceCount;

        /// <summary>
        /// Get the total number multisampling samples that this <see cref="RenderTarget2d"/> has.
        /// </summary>
        public Core.Graphics.MsaaSampleCount SampleCount => sampleCount;

        /// <summary>
        /// Gets the format of this <see cref="RenderTarget2d"/>.
        /// </summary>
        public Format Format => format;

        /// <summary>
        /// Gets whether or not this <see cref="RenderTarget2d"/> was created as a UAV (Unordered Access Visible) resource which will
        /// allow it to be used in compute shaders.
        /// </summary>
        public bool IsComputeVisible => texture.Description.BindFlags.HasFlag(BindFlags.UnorderedAccess);

        /// <summary>
        /// When this <see cref="RenderTarget2d"/> was created, how many mip levels did it start with?
        /// </summary>
        public int MipLevelCount => texture.Description.MipLevels;

        /// <summary>
        /// Size, sample count, format and slice count are cached from the description when the
        /// texture is created. With MipLevels = 0 the real count is only known from the texture,
        /// which is why MipLevelCount reads the texture's description.
        /// </summary>
        private RenderTarget2d(Device device, ResourceTracker resourceTracker, Texture2DDescription desc)
        {
            // Validation happens in the factory methods, so this constructor assumes a positive
            // size and a valid description.
            this.texture = new Texture2D(device, desc);

            size = new Size2(desc.Width, desc.Height);
            sampleCount = (Core.Graphics.MsaaSampleCount)desc.SampleDescription.Count;
            format = desc.Format;
            sliceCount = desc.ArraySize;

            this.resourceTracker = resourceTracker;
            this.resourceTracker.Register(this.texture, "");
        }

        private static void Validate(Size2 size)
        {
            if (size.Width <= 0)
            {
                throw new ArgumentOutOfRangeException("width", "Must be greater than 0");
            }
            if (size.Height <= 0)
            {
                throw new ArgumentOutOfRangeException("height", "Must be greater than 0");
            }
        }

        /// <summary>
        /// Creates a <see cref="RenderTarget2d"/> that can have render views to each of its array slices and optionally
        /// generate mip levels for each array slice.
        /// </summary>
        public static RenderTarget2d Array(Direct3D11GraphicsDevice graphicsDevice, Size2 size, int sliceCount, Format format = Format.R8G8B8A8_UNorm, bool allowUavAccess = false, bool generateMipChain = false)
        {
            Validate(size);

            if (sliceCount < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(sliceCount), "Must be greater than 0");
            }

            var desc = TextureDescriptionPresets.RenderTargetArray(size, sliceCount, format);
            // MipLevels = 0 asks Direct3D for the full chain, e.g. 256x256 gives 9 levels.
            // GenerateMipMaps is not set here, so the levels must be filled by rendering into
            // them.
            if (generateMipChain)
            {
                desc.MipLevels = 0;
            }
            if (allowUavAccess)
            {
                desc.BindFlags |= BindFlags.UnorderedAccess;
            }

            return new RenderTarget2d(graphicsDevice, graphicsDevice.ResourceFactory.ResourceTracker, desc);
        }

        /// <summary>
        /// Creates a <see cref="RenderTarget2d"/> with a single mip level.
        /// </summary>
        public static RenderTarget2d SingleMip(Direct3D11GraphicsDevice graphicsDevice, Size2 size, Format format = Format.R8G8B8A8_UNorm, bool allowUavAccess = false)
        {
            Validate(size);

            var desc = TextureDescriptionPresets.RenderTarget(size, format);
            if (allowUavAccess)
            {
                desc.BindFlags |= BindFlags.UnorderedAccess;
            }

            return new RenderTarget2d(graphicsDevice, graphicsDevice.ResourceFactory.ResourceTracker, desc);
        }

        /// <summary>
        /// Creates a render target that has its full mip chain and automatically generates mip data.  Useful for
        /// creating glossy reflections.
        /// </summary>
        public static RenderTarget2d WithFullMip(Direct3D11GraphicsDevice graphicsDevice, Size2 size, Format format = Format.R8G8B8A8_UNorm, bool allowUavAccess = false)
        {
            Validate(size);

            var desc = TextureDescriptionPresets.RenderTarget(size, format);
            if (allowUavAccess)
            {
                desc.BindFlags |= BindFlags.UnorderedAccess;
            }

            desc.MipLevels = 0; //calculate the full mip chain
            // GenerateMipMaps lets the context generate the lower levels from level 0. Direct3D
            // requires that such a texture be bindable both as a render target and as a shader
            // resource.
            desc.OptionFlags = ResourceOptionFlags.GenerateMipMaps;

            return new RenderTarget2d(graphicsDevice, graphicsDevice.ResourceFactory.ResourceTracker, desc);
        }

        /// <summary>
        /// Creates a <see cref="RenderTarget2d"/> with Msaa (MultiSample Anti-Aliasing) which allows for antialiasing when this
        /// render target has its pixel data resolved into another target that allows CPU access, such as a screenshot or video frame.
        /// </summary>
        public static RenderTarget2d WithMsaa(Direct3D11GraphicsDevice graphicsDevice, Size2 size, Core.Graphics.MsaaSampleCount sampleCount, Format format = Format.R8G8B8A8_UNorm)
        {
            Validate(size);
            var desc = TextureDescriptionPresets.RenderTarget(size, format);
            // MSAA cannot be combined with more than one mip level, and a multisampled texture
            // must be resolved into a non-multisampled one before it can be read as an ordinary
            // texture.
            desc.SampleDescription = sampleCount.GetSampleDescription();

            return new RenderTarget2d(graphicsDevice, graphicsDevice.ResourceFactory.ResourceTracker, desc);
        }

        /// <summary>
        /// Builds a non-multisampled texture with the same description, to receive a resolve of the
        /// given texture. A single-sample source throws because there is nothing to resolve.
        /// </summary>
        public static RenderTarget2d MsaaResolveTarget(Texture2D texture, ResourceTracker resourceTracker)
        {
            if (texture.Description.SampleDescription.Count == 1)
            {
                throw new ArgumentException("Texture is not multisampled", nameof(texture));
            }

            var description = texture.Description;
            // Only the sample description changes. Size, format, bind flags and mips are copied as
            // they are.
            description.SampleDescription = new SampleDescription(1, 0);

            return new RenderTarget2d(texture.Device, resourceTracker, description);
        }

        /// <summary>
        /// Provide easy access to the underlying <c>Texture2D</c>.
        /// </summary>
        public static implicit operator Texture2D(RenderTarget2d renderTarget)
        {
            return renderTarget.texture;
        }

        public void Dispose()
        {
            resourceTracker.UnRegister(texture);
            Core.Utilities.SafeDispose(ref texture);
        }
    }
}
