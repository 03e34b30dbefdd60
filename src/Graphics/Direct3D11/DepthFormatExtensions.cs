/*
 * Maps DXGI formats and the engine's depth format enums onto one another for the depth-stencil
 * view, the shader-readable view, the stencil view and the typeless resource format.
 * GetDepthViewFormat turns a raw Format into a DepthFormat, and the other methods start from that
 * DepthFormat, so a caller converts once and derives the remaining formats from the result. Each
 * method handles the same four cases, d16, d24s8, d32 and d32s8, and throws ArgumentException for
 * anything else.
 */
using System;
using SharpDX.DXGI;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public static class DepthFormatExtensions
    {
        public static DepthFormat GetDepthViewFormat(this Format format)
        {
            // The enum cast never fails, whatever the value; the switch below is what decides
            // whether the format is already a depth view format, and if so it is returned
            // unchanged.
            var depthFormat = (DepthFormat)format;

            switch (depthFormat)
            {
                case DepthFormat.d16:
                case DepthFormat.d24s8:
                case DepthFormat.d32:
                case DepthFormat.d32s8:
                    return depthFormat;
            }

            // Not a depth view format, so the same value is tried as a typeless resource format; a
            // typeless d24s8, for instance, yields DepthFormat.d24s8.
            var typelessFormat = (TypelessDepthFormat)format;

            switch (typelessFormat)
            {
                case TypelessDepthFormat.d16:
                    return DepthFormat.d16;
                case TypelessDepthFormat.d24s8:
                    return DepthFormat.d24s8;

                case TypelessDepthFormat.d32:
                    return DepthFormat.d32;
                case TypelessDepthFormat.d32s8:
                    return DepthFormat.d32s8;
            }

            // Reached only when the value is in neither set of four.
            throw new ArgumentException("format", "This is not a valid depth stencil view format");
        }

        public static DepthShaderViewFormat GetShaderViewFormat(this DepthFormat depthFormat)
        {
            switch(depthFormat)
            {
                case DepthFormat.d16:
                    return DepthShaderViewFormat.d16;
                case DepthFormat.d24s8:
                    return DepthShaderViewFormat.d24s8;

                case DepthFormat.d32:
                    return DepthShaderViewFormat.d32;
                case DepthFormat.d32s8:
                    return DepthShaderViewFormat.d32s8;
            }

            throw new ArgumentException("format", "This is not a valid depth format");
        }

        public static TypelessDepthFormat GetTypelessFormat(this DepthFormat depthFormat)
        {
            switch (depthFormat)
            {
                case DepthFormat.d16:
                    return TypelessDepthFormat.d16;
                case DepthFormat.d24s8:
                    return TypelessDepthFormat.d24s8;

                case DepthFormat.d32:
                    return TypelessDepthFormat.d32;
                case DepthFormat.d32s8:
                    return TypelessDepthFormat.d32s8;
            }

            throw new ArgumentException("format", "This is not a valid depth format");
        }

        public static StencilShaderViewFormat GetStencilShaderViewFormat(this DepthFormat depthFormat)
        {
            switch (depthFormat)
            {
                case DepthFormat.d16:
                    return StencilShaderViewFormat.d32;
                case DepthFormat.d24s8:
                    return StencilShaderViewFormat.d24s8;

                case DepthFormat.d32:
                    return StencilShaderViewFormat.d32;
                case DepthFormat.d32s8:
                    return StencilShaderViewFormat.d32s8;
            }

            throw new ArgumentException("format", "This is not a valid depth format");
        }

        /// <summary>
        /// Only the two formats with an s8 component report a stencil; d16 and d32 return false.
        /// </summary>
        public static bool HasStencil(this DepthFormat depthFormat)
        {
            switch (depthFormat)
            {
                case DepthFormat.d16:
                    return false;
                case DepthFormat.d24s8:
                    return true;

                case DepthFormat.d32:
                    return false;
                case DepthFormat.d32s8:
                    return true;
            }

            throw new ArgumentException("format", "This is not a valid depth format");
        }
    }
}
