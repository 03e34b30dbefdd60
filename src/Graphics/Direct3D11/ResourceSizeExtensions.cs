/*
 * Estimates the bytes a Direct3D 11 resource occupies from its description. Buffers report their
 * byte size, textures multiply texel counts by the format's byte size, and any other resource
 * yields 0.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Runtime.InteropServices;
using Resource = SharpDX.Direct3D11.Resource;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public static class ResourceSizeExtensions
    {
        /// <summary>
        /// Computes an estimate of the allocation size of the memory of which the resource consists.
        /// </summary>
        public static int EstimateResourceSize(this Resource resource)
        {
            if (resource is SharpDX.Direct3D11.Buffer)
            {
                return (resource as SharpDX.Direct3D11.Buffer).Description.SizeInBytes;
            }
            else if (resource is Texture1D)
            {
                // Only the top mip level is counted for 1D textures.
                var desc = (resource as Texture1D).Description;
                return desc.Width * desc.ArraySize * desc.Format.SizeOfInBytes();
            }
            else if (resource is Texture2D)
            {
                var desc = (resource as Texture2D).Description;

                var size = new Size2(desc.Width, desc.Height);

                int ret = 0;
                // Sums each mip level, halving width and height per level with a floor of 1, and
                // multiplies by array size and sample count. Example: a 4x4 texture with three
                // mips, a 4-byte format, one slice and one sample gives 16*4 + 4*4 + 1*4 = 84.
                for (int i = 0; i < desc.MipLevels; ++i)
                {
                    ret += size.Width * size.Height * desc.ArraySize * desc.Format.SizeOfInBytes() * (desc.SampleDescription.Count);

                    size.Width /= 2;
                    size.Height /= 2;

                    size.Width = Math.Max(size.Width, 1);
                    size.Height = Math.Max(size.Height, 1);
                }

                return ret;
            }
            else if (resource is Texture3D)
            {
                var desc = (resource as Texture3D).Description;

                var size = new Int3(desc.Width, desc.Height, desc.Depth);

                int ret = 0;
                // Works like the 2D case, except that depth is halved too and array size and
                // sample count do not apply. Example: 4x4x4 with three mips at 1 byte gives 64 + 8
                // + 1 = 73.
                for (int i = 0; i < desc.MipLevels; ++i)
                {
                    ret += size.X * size.Y * size.Z * desc.Format.SizeOfInBytes();

                    size.X /= 2;
                    size.Y /= 2;
                    size.Z /= 2;

                    size.X = Math.Max(size.X, 1);
                    size.Y = Math.Max(size.Y, 1);
                    size.Z = Math.Max(size.Z, 1);
                }

                return ret;
            }

            return 0;
        }
    }

}
