/*
 * Holds four pixel shaders for line segments and hands them out through one getter per vertex
 * layout. Each shader is declared by a descriptor attribute that names an effect file and an entry
 * point. The getters return the stored fields as they are, and Dispose releases all four.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{
    [ShaderCollection("Line segment tube extruders", SchaderCollectionStorage.PreferIsolated)]
    public sealed class LineSegmentPixelShaders : IDisposable
    {
        const string basePS = "/fx/base/PS/";

        [ShaderDescriptor(basePS + "SolidColor.fx", "PS_Constant", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_constant;

        [ShaderDescriptor(basePS + "SolidColor.fx", "PS_Vertex_Constant_Multiply", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_attribute_constant_multiply;

        [ShaderDescriptor(basePS + "Textured_Gradient1d.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_gradient;

        /// <summary>
        /// Shares its file and entry point with ps_gradient and differs from it only by the
        /// USE_COLOR_ATTRIBUTE macro set to 1; PositionColorGradient returns this variant.
        /// </summary>
        [ShaderDescriptor(basePS + "Textured_Gradient1d.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("USE_COLOR_ATTRIBUTE", "1")]
        PixelShaderResource ps_attribute_gradient_multiply;

        public PixelShaderResource PositionOnly()
        {
            return ps_constant;
        }

        public PixelShaderResource PositionColor()
        {
            return ps_attribute_constant_multiply;
        }

        public PixelShaderResource PositionGradient()
        {
            return ps_gradient;
        }

        public PixelShaderResource PositionColorGradient()
        {
            return ps_attribute_gradient_multiply;
        }

        /// <summary>
        /// Each field is passed to Utilities.SafeDispose by reference, so the helper works on the
        /// field itself rather than on a copy.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref ps_constant);
            Utilities.SafeDispose(ref ps_attribute_constant_multiply);
            Utilities.SafeDispose(ref ps_gradient);
            Utilities.SafeDispose(ref ps_attribute_gradient_multiply);
        }
    }
}
