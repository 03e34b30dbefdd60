/*
 * Pairs the VS entry point of VertexTransform.fx with the PS_Blend pixel shader of
 * CombineScenes.fx, as the field attributes describe, and asks for shared collection storage. Each
 * read of GetPipeline builds a new pipeline state from both shaders, and Dispose releases them.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    [ShaderCollection("Combine scenes", SchaderCollectionStorage.PreferShared)]
    [ComVisible(false)]
    public sealed class CombineSceneShaders : IDisposable
    {
        private const string basePath = "/fx/compositing/";

        [ShaderDescriptor(basePath + "/VertexTransform.fx", "VS", ShaderByteCodeType.VertexShader)]
        private VertexShaderResource vs;

        [ShaderDescriptor(basePath + "/CombineScenes.fx", "PS_Blend", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps;

        public PipelineState GetPipeline
        {
            get
            {
                return PipelineState.VSPS(this.vs, this.ps);
            }
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref this.vs);
            Utilities.SafeDispose(ref this.ps);
        }
    }
}
