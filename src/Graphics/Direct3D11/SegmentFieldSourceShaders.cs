/*
 * Builds pipeline states for drawing segments taken from a 2D field. Each state pairs one vertex
 * shader entry point with one of two line geometry shader variants and a pixel shader supplied by
 * the caller. The two getters differ only in the geometry shader; the second one has
 * OUTPUT_TEXCOORD set to 1.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{
    [ShaderCollection("Line from field renderer", SchaderCollectionStorage.PreferIsolated)]
    public sealed class SegmentFieldSourceShaders : IDisposable
    {
        const string baseVS = "/fx/base/VS/";
        const string baseGS = "/fx/base/GS/";
        const string basePS = "/fx/base/PS/";


        [ShaderDescriptor(baseVS + "Segment3d_FieldSource.fx", "VS_2D", ShaderByteCodeType.VertexShader)]
        VertexShaderResource vs_2d;

        [ShaderDescriptor(baseGS + "Segment3d_Line.fx", "GS", ShaderByteCodeType.GeometryShader)]
        GeometryShaderResource gs_position;

        [ShaderDescriptor(baseGS + "Segment3d_Line.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("OUTPUT_TEXCOORD", "1")]
        GeometryShaderResource gs_position_uv;
        
        
        /// <summary>
        /// Dispose releases only the three fields declared here, not the pixel shader passed in.
        /// </summary>
        public PipelineState Get2dFieldViewSolidColor(PixelShaderResource pixelShader)
        {
            return PipelineState.VS_GS_PS(vs_2d, gs_position, pixelShader);
        }

        public PipelineState Get2dFieldViewSolidColorGradient(PixelShaderResource pixelShader)
        {
            return PipelineState.VS_GS_PS(vs_2d, gs_position_uv, pixelShader);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref vs_2d);
            Utilities.SafeDispose(ref gs_position);
            Utilities.SafeDispose(ref gs_position_uv);
        }
    }
}
