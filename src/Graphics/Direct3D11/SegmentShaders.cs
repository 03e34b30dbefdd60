/*
 * Assembles vertex, geometry and pixel shader pipeline states for drawing line segments read from
 * GPU buffers. The vertex shader variants are arrays indexed by FetchMode, one variant per
 * SEGMENT_FETCH_MODE value, with separate arrays for size and color buffer inputs. The geometry
 * shaders are single variants that differ by color and texture coordinate output. Each getter
 * picks a default geometry shader that a caller may replace, indexes the vertex array by fetch
 * mode, and combines both with the caller's pixel shader.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{
    [ShaderCollection("Line segment renderers", SchaderCollectionStorage.PreferIsolated)]
    public sealed class SegmentShaders : IDisposable
    {
        const string baseVS = "/fx/base/VS/";
        const string baseGS = "/fx/base/GS/";
        const string basePS = "/fx/base/PS/";

        /// <summary>
        /// The values 0 through 5 are used directly as indices into the vertex shader arrays, so
        /// inserting or reordering members shifts every later variant.
        /// </summary>
        public enum FetchMode
        {
            FromTo_SeparateBuffers,
            FromTo_PackedBuffer,
            FromTo_PairBuffer,
            FromTo_Indexed_SeparateBuffer,
            FromTo_Indexed_PairBuffer,
            FromDirection_SeparateBuffers
        }

        /// <summary>
        /// The getters read this array with (int)fetchMode, so its layout must follow the FetchMode
        /// enum order given in ShaderEnumMacroRange.
        /// </summary>
        [ShaderDescriptor(baseVS + "Segment3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderEnumMacroRange("SEGMENT_FETCH_MODE", typeof(FetchMode))]
        VertexShaderResource[] vs_positionOnly;

        [ShaderDescriptor(baseVS + "Segment3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderEnumMacroRange("SEGMENT_FETCH_MODE", typeof(FetchMode))]
        [ShaderMacro("ENABLE_SIZE_BUFFER", "1")]
        VertexShaderResource[] vs_position_size;

        [ShaderDescriptor(baseVS + "Segment3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderEnumMacroRange("SEGMENT_FETCH_MODE", typeof(FetchMode))]
        [ShaderMacro("ENABLE_COLOR_BUFFER", "1")]
        VertexShaderResource[] vs_position_color;

        [ShaderDescriptor(baseVS + "Segment3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderEnumMacroRange("SEGMENT_FETCH_MODE", typeof(FetchMode))]
        [ShaderMacro("ENABLE_COLOR_BUFFER", "1")]
        [ShaderMacro("ENABLE_SIZE_BUFFER", "1")]
        VertexShaderResource[] vs_position_color_size;

        [ShaderDescriptor(baseGS + "Segment3d_Line.fx", "GS", ShaderByteCodeType.GeometryShader)]
        GeometryShaderResource gs_position;

        [ShaderDescriptor(baseGS + "Segment3d_Line.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_COLOR", "1")]
        GeometryShaderResource gs_position_color;

        [ShaderDescriptor(baseGS + "Segment3d_Line.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("OUTPUT_TEXCOORD", "1")]
        GeometryShaderResource gs_position_uv;

        [ShaderDescriptor(baseGS + "Segment3d_Line.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_COLOR", "1")]
        [ShaderMacro("OUTPUT_TEXCOORD", "1")]
        GeometryShaderResource gs_position_color_uv;

        /// <summary>
        /// A non-null customGeometryShader replaces the default, and useRadius switches to the
        /// vertex variant with ENABLE_SIZE_BUFFER set. For example, FromTo_PairBuffer with
        /// useRadius true reads vs_position_size[2].
        /// </summary>
        public PipelineState PositionOnly(FetchMode fetchMode, bool useRadius, GeometryShaderResource customGeometryShader, PixelShaderResource pixelShader)
        {
            GeometryShaderResource geometryShader = customGeometryShader ?? gs_position;
            int ndx = (int)fetchMode;
            if (useRadius) return PipelineState.VS_GS_PS(vs_position_size[ndx], geometryShader, pixelShader);
            else return PipelineState.VS_GS_PS(vs_positionOnly[ndx], geometryShader, pixelShader);
        }

        /// <summary>
        /// Selects the same way as PositionOnly, but over the color buffer variants, and defaults
        /// to the geometry shader built with ENABLE_COLOR.
        /// </summary>
        public PipelineState PositionColor(FetchMode fetchMode, bool useRadius, GeometryShaderResource customGeometryShader, PixelShaderResource pixelShader)
        {
            GeometryShaderResource geometryShader = customGeometryShader ?? gs_position_color;
            int ndx = (int)fetchMode;
            if (useRadius) return PipelineState.VS_GS_PS(vs_position_color_size[ndx], geometryShader, pixelShader);
            else return PipelineState.VS_GS_PS(vs_position_color[ndx], geometryShader, pixelShader);
        }

        /// <summary>
        /// Always uses the position-only vertex array and defaults to the geometry shader that
        /// outputs texture coordinates.
        /// </summary>
        public PipelineState PositionGradient(FetchMode fetchMode, bool useRadius, GeometryShaderResource customGeometryShader, PixelShaderResource pixelShader)
        {
            GeometryShaderResource geometryShader = customGeometryShader ?? gs_position_uv;
            int ndx = (int)fetchMode;
            return PipelineState.VS_GS_PS(vs_positionOnly[ndx], geometryShader, pixelShader);
        }

        /// <summary>
        /// Uses the color vertex array at the fetch mode index and defaults to the geometry shader
        /// with both ENABLE_COLOR and OUTPUT_TEXCOORD set.
        /// </summary>
        public PipelineState PositionColorGradient(FetchMode fetchMode, bool useRadius, GeometryShaderResource customGeometryShader, PixelShaderResource pixelShader)
        {
            GeometryShaderResource geometryShader = customGeometryShader ?? gs_position_color_uv;
            int ndx = (int)fetchMode;
            return PipelineState.VS_GS_PS(vs_position_color[ndx], geometryShader, pixelShader);
        }

        /// <summary>
        /// Releases only the shaders declared here; custom geometry shaders and pixel shaders
        /// passed to the getters are left to their callers.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDisposeAll(vs_positionOnly);
            Utilities.SafeDisposeAll(vs_position_color);
            Utilities.SafeDisposeAll(vs_position_color_size);
            Utilities.SafeDisposeAll(vs_position_size);

            Utilities.SafeDispose(ref gs_position);
            Utilities.SafeDispose(ref gs_position_color);
            Utilities.SafeDispose(ref gs_position_color_uv);
            Utilities.SafeDispose(ref gs_position_uv);
        }
    }
}
