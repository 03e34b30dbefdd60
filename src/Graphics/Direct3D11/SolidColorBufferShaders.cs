/*
 * Supplies a single pipeline state that pairs the instanced TransformColorInstanced vertex shader
 * with the SolidPSColor pixel shader. It returns the vertex shader's binding context through an
 * out parameter, so the caller can match its vertex buffers to the shader's input. Dispose
 * disposes both shaders.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Allows to use omega indices, colors per vertex and constant values at the vertex input stage
    /// </summary>
    [ShaderCollection("Solid Color Buffer Fetch", SchaderCollectionStorage.Default)]
    [ComVisible(false)]
    public sealed class SolidColorBufferShaders : IDisposable
    {
        const string baseVS = "/fx/base/VS/";
        const string basePS = "/fx/base/PS/";

        [ShaderDescriptor(baseVS +"/TransformColorInstanced.fx", "Transform_VS_Instanced_Mod", ShaderByteCodeType.VertexShader)]
        VertexShaderWithBindingContext vs;

        [ShaderDescriptor(basePS + "/SolidPSColor.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps;

        public PipelineState GetPipelineState(out GeometryBindingContext bindingContext)
        {
            // The binding context comes from the vertex shader, because the input signature
            // belongs to the vertex stage.
            bindingContext = vs.BindingContext;
            return PipelineState.VSPS(vs.VertexShader, ps);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref vs);
            Utilities.SafeDispose(ref ps);
        }
    }
}
