/*
 * Adds a Format extension that tells whether a DXGI format stores exactly one channel. The listed
 * 8-, 16- and 32-bit R formats and the BC4 formats count as single-channel.
 */
using SeldaVik.Graphics.Direct3D11;
using SharpDX.DXGI;
using System.Diagnostics.Contracts;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
	[ComVisible(false)] public static class FormatExtensions
	{
        [Pure]
        public static bool IsSingleChannel(this Format format)
        {
            // Any format not listed returns false. For example, R32_Float returns true, while
            // R16G16_Float, R8G8B8A8_UNorm and the depth formats such as D32_Float return false.
            switch (format)
            {
                case Format.R8_SInt:
                case Format.R8_SNorm:
                case Format.R8_Typeless:
                case Format.R8_UInt:
                case Format.R8_UNorm:
                case Format.R16_SInt:
                case Format.R16_SNorm:
                case Format.R16_Typeless:
                case Format.R16_UInt:
                case Format.R16_UNorm:
                case Format.R16_Float:
                case Format.R32_SInt:
                case Format.R32_Typeless:
                case Format.R32_UInt:
                case Format.R32_Float:
                case Format.BC4_Typeless:
                case Format.BC4_SNorm:
                case Format.BC4_UNorm:
			        return true;

		        default:
                    return false;
            }
        }
	}
}
