/*
 * Builds unlit pipeline states that draw surface normals as color, in a smooth and a flat variant.
 * Each vertex shader array holds one compiled variant per NormalSpace value, and each pixel shader
 * array holds two variants of the NORMALIZE_ZERO_ONE macro. A pipeline is picked by indexing both
 * arrays with the caller's arguments. The smooth and flat methods each use their own pair of
 * arrays and never mix them.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{

    /// <summary>
    /// Passes normals from the Vertex Shader Stage into the Pixel pipeline.
    /// </summary>
    [ShaderCollection("Normals debug view", SchaderCollectionStorage.PreferShared)]
    [ComVisible(false)]
    public sealed class NormalsShaders : IDisposable
    {


        const string baseVS = "/fx/base/VS/";
        const string basePS = "/fx/base/PS/";

        [ShaderDescriptor(baseVS + "/PassNormals.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderEnumMacroRange("NORMAL_SPACE_MODE", typeof(NormalSpace))]
        VertexShaderWithBindingContext[] vertexShaders;

        [ShaderDescriptor(baseVS + "/PassNormals.fx", "VS_Flat", ShaderByteCodeType.VertexShader)]
        [ShaderEnumMacroRange("NORMAL_SPACE_MODE", typeof(NormalSpace))]
        VertexShaderWithBindingContext[] vertexShaders_flat;

        [ShaderDescriptor(basePS + "/PS_Normals.fx", "PS_Normal", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("NORMALIZE_ZERO_ONE", ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] pixelShaders;

        [ShaderDescriptor(basePS + "/PS_Normals.fx", "PS_Normal_Flat", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("NORMALIZE_ZERO_ONE", ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] pixelShaders_flat;

        /// <summary>
        /// normal-shading paired that will provide unlit surface normals. 
        /// </summary>
        /// <param name="normalizeZeroOne">clamps surface normals in 0-1 range, can be used to decode normal mask textures</param>
        /// <param name="bindingContext">required input signature for the vertex stage</param>
        public PipelineState GetPipelineState(NormalSpace normalSpace,bool normalizeZeroOne, out GeometryBindingContext bindingContext)
        {
            // Both indices depend on array position: the NormalSpace value picks the vertex
            // variant, and the flag maps false to 0 and true to 1. For example, a NormalSpace
            // value of 2 with normalizeZeroOne true uses vertexShaders[2] and pixelShaders[1]. An
            // enum value beyond the array length throws IndexOutOfRangeException.
            int i = (int)normalSpace;
            int j = normalizeZeroOne ? (1) : (0);
            bindingContext = vertexShaders[i].BindingContext;
            return PipelineState.VSPS(vertexShaders[i].VertexShader,pixelShaders[j]);
        }

        public PipelineState GetPipelineState_Flat(NormalSpace normalSpace,bool normalizeZeroOne, out GeometryBindingContext bindingContext)
        {
            // Uses the same indexing as GetPipelineState but against the flat arrays, so a flat
            // pixel shader is always paired with a flat vertex shader.
            int i = (int)normalSpace;
            int j = normalizeZeroOne ? (1) : (0);
            bindingContext = vertexShaders_flat[i].BindingContext;
            return PipelineState.VSPS(vertexShaders_flat[i].VertexShader, pixelShaders_flat[j]);
        }
        public void Dispose()
        {
            Utilities.SafeDisposeAll(vertexShaders);
            Utilities.SafeDisposeAll(pixelShaders);
            Utilities.SafeDisposeAll(vertexShaders_flat);
            Utilities.SafeDisposeAll(pixelShaders_flat);
        }
    }
}
