/*
 * Builds pipelines for simple shading from SimpleShadingPS.fx. Each entry point has two variants,
 * with ENABLE_COLOR off at index 0 and on at index 1. The vertex shader always comes from the
 * caller's vertex fetcher. The options choose between depth-only, textured and untextured pixel
 * shaders, and Dispose disposes both arrays.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false), ShaderCollection("Simpe shading", SchaderCollectionStorage.PreferShared)]
    public class SimpleShadingShaders : IDisposable
    {
        [ShaderDescriptor("/fx/scene/materials/SimpleShadingPS.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_notexture;

        [ShaderDescriptor("/fx/scene/materials/SimpleShadingPS.fx", "PS_Textured", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_texture;

        public PipelineState GetPipeline(IGeometryVertexFetcher vertexFetcher, GeometryRendererOptions options)
        {
            // For depth-only rendering the pipeline gets a null pixel shader, so only the vertex
            // stage is set.
            if (options.DepthOnlyRendering) return PipelineState.VSPS(vertexFetcher.GetVertexfetcher(options), null);
            // Index 1 is the ENABLE_COLOR variant, used when the source supplies colors. The same
            // index is used for both arrays.
            var t = (options.SourceProvidesColor) ? 1 : 0;
            return options.TexturingEnabled ? 
                PipelineState.VSPS(vertexFetcher.GetVertexfetcher(options), ps_texture[t]) : 
                PipelineState.VSPS(vertexFetcher.GetVertexfetcher(options), ps_notexture[t]);
        }


        public void Dispose()
        {
            Utilities.SafeDisposeAll(ps_notexture);
            Utilities.SafeDisposeAll(ps_texture);
        }
    }
}
