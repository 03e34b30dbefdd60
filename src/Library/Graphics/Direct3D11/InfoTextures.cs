/*
 * Two functions that report the dimensions, format and mip count of a 2D or 3D texture view
 * through out parameters. A null view is not an error: every numeric output becomes -1 and the
 * format becomes Unknown, so callers can tell a missing texture from a real one.
 */
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[FunctionLibrary("InfoTextures")]
	[ComVisible(false)]
	public static class InfoTextures
	{
		[Metadata("flt.library.graphics.direct3d11.texture.info.2s", "Info", "Direct3D11", SubCategory = "Texture2D", Author = "jdoe", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static void Info2(Texture2dReadView input, out int width, out int height, out SharpDX.DXGI.Format format, out int arraySize, out int mipLevels)

        {

            // All five outputs must be assigned on the null path as well, because C# requires
            // every out parameter to be set before returning.
            if (input == null)

            {

                width = -1;

                height = -1;

                format = SharpDX.DXGI.Format.Unknown;

                mipLevels = -1;

                arraySize = -1;

                return;

            }

            // Width and height come from the view's 2D size, and ArraySize is 1 for a plain
            // texture.
            width = input.Size.Width;

            height = input.Size.Height;

            format = input.Format;

            arraySize = input.ArraySize;

            mipLevels = input.MipLevels;

        }

		
		[Metadata("flt.library.graphics.direct3d11.texture.info.3d", "Info", "Direct3D11", SubCategory = "Texture3D", Author = "jdoe", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static void Info3(Texture3dReadView input, out int width, out int height, out int depth, out SharpDX.DXGI.Format format, out int mipLevels)

        {

            if (input == null)

            {

                width = -1;

                height = -1;

                depth = -1;

                format = SharpDX.DXGI.Format.Unknown;

                mipLevels = -1;

                return;

            }

            // The 3D size is read component by component: X is width, Y is height and Z is depth.
            width = input.Size.X;

            height = input.Size.Y;

            depth = input.Size.Z;

            format = input.Format;

            mipLevels = input.MipLevels;

        }
	}
}
