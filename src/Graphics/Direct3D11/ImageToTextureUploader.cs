/*
 * Turns a CPU image into a GPU texture a shader can sample. Create picks a DXGI format from the
 * image descriptor's channel type and channel count, uploads the pixel memory once through
 * ImmutableTexture2d, and returns a read view of it. Images it has no format for give null rather
 * than an exception, so callers must check the result.
 */
using System;
using SeldaVik.Core.Multimedia;
using SharpDX;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class ImageToTextureUploader
    {
        /// <summary>
        /// The image's pixel memory is read only while the texture is being created, so it can be
        /// released once this call returns. preferRawView matters only for the 8-bit and 16-bit
        /// integer cases that offer it.
        /// </summary>
        public static Texture2dReadView Create(Direct3D11GraphicsDevice graphicsDevice, IImage image, bool preferRawView = false)
        {
            // Unknown marks "no match". It stays set for three-channel images, for channel counts
            // other than 1, 2 or 4, and for channel formats not listed below. The check near the
            // end turns that into a null result.
            var format = Format.Unknown;
            if (image.Descriptor.ChannelFormat == ChannelFormat.UnsignedByte)
            {
                if (image.Descriptor.ChannelCount == 1)
                {
                    // Raw views read stored integers as they are, while UNorm scales them to 0..1.
                    // A stored 255 is sampled as 255 through R8_UInt but as 1.0 through R8_UNorm.
                    format = preferRawView ? Format.R8_UInt : Format.R8_UNorm;
                }
                else if (image.Descriptor.ChannelCount == 2)
                {
                    format = preferRawView ? Format.R8G8_UInt : Format.R8G8_UNorm;
                }
                else if (image.Descriptor.ChannelCount == 4)
                {
                    // Four-channel unsigned bytes ignore preferRawView. The descriptor's color
                    // space picks the channel order instead, BGRA for BGR and RGBA for anything
                    // else.
                    format = image.Descriptor.ColorSpace == ColorSpace.BGR ? Format.B8G8R8A8_UNorm : Format.R8G8B8A8_UNorm;
                }
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.SignedByte)
            {
                if (image.Descriptor.ChannelCount == 1)
                {
                    format = preferRawView ? Format.R8_SInt : Format.R8_SNorm;
                }
                else if (image.Descriptor.ChannelCount == 2)
                {
                    format = preferRawView ? Format.R8G8_SInt : Format.R8G8_SNorm;
                }
                else if (image.Descriptor.ChannelCount == 4)
                {
                    // This is the only signed-byte case with no raw option, so preferRawView has
                    // no effect here.
                    format = Format.R8G8B8A8_SNorm;
                }
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.UnsignedShort)
            {
                if (image.Descriptor.ChannelCount == 1)
                {
                    format = preferRawView ? Format.R16_UInt : Format.R16_UNorm;
                }
                else if (image.Descriptor.ChannelCount == 2)
                {
                    format = preferRawView ? Format.R16G16_UInt : Format.R16G16_UNorm;
                }
                else if (image.Descriptor.ChannelCount == 4)
                {
                    format = preferRawView ? Format.R16G16B16A16_UInt : Format.R16G16B16A16_UNorm;
                }
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.SignedShort)
            {
                if (image.Descriptor.ChannelCount == 1)
                {
                    format = preferRawView ? Format.R16_SInt : Format.R16_SNorm;
                }
                else if (image.Descriptor.ChannelCount == 2)
                {
                    format = preferRawView ? Format.R16G16_SInt : Format.R16G16_SNorm;
                }
                else if (image.Descriptor.ChannelCount == 4)
                {
                    format = preferRawView ? Format.R16G16B16A16_SInt : Format.R16G16B16A16_SNorm;
                }
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.UnsignedInt)
            {
                // 32-bit unsigned integers have only integer formats here, so they are always read
                // raw whatever preferRawView says.
                if (image.Descriptor.ChannelCount == 1)
                {
                    format = Format.R32_UInt;
                }
                else if (image.Descriptor.ChannelCount == 2)
                {
                    format = Format.R32G32_UInt;
                }
                else if (image.Descriptor.ChannelCount == 4)
                {
                    format = Format.R32G32B32A32_UInt;
                }
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.HalfFloat)
            {
                if (image.Descriptor.ChannelCount == 1)
                {
                    format = Format.R16_Float;
                }
                else if (image.Descriptor.ChannelCount == 2)
                {
                    format = Format.R16G16_Float;
                }
                else if (image.Descriptor.ChannelCount == 4)
                {
                    format = Format.R16G16B16A16_Float;
                }
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.Float)
            {
                if (image.Descriptor.ChannelCount == 1)
                {
                    format = Format.R32_Float;
                }
                else if (image.Descriptor.ChannelCount == 2)
                {
                    format = Format.R32G32_Float;
                }
                else if (image.Descriptor.ChannelCount == 4)
                {
                    format = Format.R32G32B32A32_Float;
                }
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.BC1)
            {
                // Block-compressed formats are chosen by channel format alone; channel count is
                // not checked.
                format = Format.BC1_UNorm;
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.BC3)
            {
                format = Format.BC3_UNorm;
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.BC4)
            {
                format = Format.BC4_UNorm;
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.BC7)
            {
                format = Format.BC7_UNorm;
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.BC6_Signed)
            {
                format = Format.BC6H_Sf16;
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.BC6_Unsigned)
            {
                format = Format.BC6H_Uf16;
            }

            if (format != Format.Unknown)
            {
                // The row stride from the descriptor is passed as the row pitch of the single
                // subresource. Width and height come straight from the descriptor, and SingleSlice
                // throws if either is zero or less.
                using (var texture = ImmutableTexture2d.SingleSlice(
                    graphicsDevice,
                    graphicsDevice.ResourceFactory.ResourceTracker,
                    new Size2(image.Descriptor.Width, image.Descriptor.Height),
                    format,
                    new DataRectangle(image.DataPointer, image.Descriptor.RowStrideInBytes)))
                {
                    // The view is acquired before the using block ends, so the wrapper is disposed
                    // right after. The caller owns only the returned view.
                    return texture.AcquireReadView();
                }
            }

            // This is reached only when no format matched, so no texture is created.
            return null;
        }
    }
}
