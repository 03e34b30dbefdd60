/*
 * Holds a vertex shader and a geometry shader, both loaded from the same effect file through their
 * descriptor attributes. GetPipelineState pairs them with a pixel shader supplied by the caller to
 * make a three-stage pipeline state. Dispose frees only the two shaders held here and never the
 * pixel shader passed in.
 */
using SeldaVik.Core.Graphics;
using System;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ShaderCollection(name: "Distance field generator : GS")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DistanceFieldGeneratorGSShaders : IDisposable
    {
        [ShaderDescriptor(@"/fx/algorithms//distancefields/DistanceField_GS.fx", "VS", ShaderByteCodeType.VertexShader)]
        VertexShaderResource vs;

        [ShaderDescriptor(@"/fx/algorithms//distancefields/DistanceField_GS.fx", "GS", ShaderByteCodeType.GeometryShader)]
        GeometryShaderResource gs;

        /// <summary>
        /// The pixel shader is not stored, so the caller keeps ownership of it and decides how long
        /// it lives.
        /// </summary>
        public PipelineState GetPipelineState(PixelShaderResource pixelShader)
        {
            return PipelineState.VS_GS_PS(vs, gs, pixelShader);
        }

        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref this.vs);
            Core.Utilities.SafeDispose(ref this.gs);
        }
    }
}
