/*
 * Wraps immutable Direct3D 11 one-dimensional textures that receive all their data at creation:
 * either one texture from one stream, or a texture array with one slice per stream. Each wrapper
 * registers its texture with a ResourceTracker when constructed, unregisters it before disposal,
 * and converts implicitly to the underlying Texture1D for binding. Texture1dDescriptionPresets
 * supplies the single-mip, shader-resource-only descriptions used here, plus a dynamic variant.
 */
using System;
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System.Runtime.InteropServices;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public class ImmutableTexture1d : IDisposable
    {
        ResourceTracker resourceTracker;
        SharpDX.Direct3D11.Texture1D texture;

        /// <summary>
        /// Private, so instances come only from the factories, and every instance has its texture
        /// registered.
        /// </summary>
        ImmutableTexture1d(SharpDX.Direct3D11.Texture1D texture, ResourceTracker resourceTracker)
        {
            this.texture = texture;
            this.resourceTracker = resourceTracker;
            this.resourceTracker.Register(this.texture
                );
        }

        /// <summary>
        /// Immutable textures cannot be written later, so dataStream must already hold width texels
        /// in the given format.
        /// </summary>
        public static ImmutableTexture1d SingleArray(Device device, ResourceTracker resourceTracker, int width, Format format, DataStream dataStream)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            if (width <= 0)
                throw new ArgumentNullException("width", "Width must be greater than 0");

            var desc = Texture1dDescriptionPresets.Immutable(width, format);

            return new ImmutableTexture1d(new SharpDX.Direct3D11.Texture1D(device, desc, dataStream), resourceTracker);
        }

        public static ImmutableTexture1d Array(Device device, ResourceTracker resourceTracker, int width, int pixelSize, Format format, params DataStream[] dataStream)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            if (width <= 0)
                throw new ArgumentNullException("width", "Width must be greater than 0");

            // The array size is the number of streams, so each stream becomes one slice, in
            // argument order.
            var desc = Texture1dDescriptionPresets.ImmutableArray(width, dataStream.Length, format);
            var dataBoxes = new DataBox[dataStream.Length];
            for (int i = 0; i < dataBoxes.Length; i++)
            {
                dataBoxes[i].DataPointer = dataStream[i].DataPointer;
                // A 1D slice is one row, so row and slice pitch are both its byte size: width 256
                // with pixelSize 4 gives 1024.
                dataBoxes[i].RowPitch = pixelSize * width;
                dataBoxes[i].SlicePitch = pixelSize * width;
            }

            return new ImmutableTexture1d(new SharpDX.Direct3D11.Texture1D(device, desc, dataBoxes), resourceTracker);
        }

        /// <summary>
        /// Returns the wrapped texture without transferring it; the wrapper still disposes it.
        /// </summary>
        public static implicit operator SharpDX.Direct3D11.Texture1D(ImmutableTexture1d texture)
        {
            return texture.texture;
        }

        /// <summary>
        /// Unregisters while the texture reference is still set, then disposes it.
        /// </summary>
        public void Dispose()
        {
            resourceTracker.UnRegister(texture);
            SeldaVik.Core.Utilities.SafeDispose(ref texture);
        }
    }

    [ComVisible(false)]
    public static class Texture1dDescriptionPresets
    {
        /// <summary>
        /// One texture with one mip level, bound only as a shader resource; Immutable usage means
        /// the data must be supplied when the texture is created.
        /// </summary>
        public static Texture1DDescription Immutable(int width, Format format)
        {
            return new Texture1DDescription()
            {
                ArraySize = 1,
                BindFlags = BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                Format = format,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                Usage = ResourceUsage.Immutable,
                Width = width
            };
        }

        /// <summary>
        /// A single texture the CPU rewrites through Map with WriteDiscard.
        /// </summary>
        public static Texture1DDescription Dynamic(int width, Format format)
        {
            return new Texture1DDescription()
            {
                ArraySize = 1,
                BindFlags = BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.Write,
                Format = format,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                Usage = ResourceUsage.Dynamic,
                Width = width
            };
        }

        /// <summary>
        /// Same as Immutable, but with arraySize slices.
        /// </summary>
        public static Texture1DDescription ImmutableArray(int width, int arraySize, Format format)
        {
            return new Texture1DDescription()
            {
                ArraySize = arraySize,
                BindFlags = BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                Format = format,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                Usage = ResourceUsage.Immutable,
                Width = width
            };
        }
    }
}
