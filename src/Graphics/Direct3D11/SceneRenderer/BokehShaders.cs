/*
 * Holds the bokeh shaders from Bokeh.fx and builds the two pipelines they need. AppendSprites is a
 * full-screen pass that pairs the shared full-screen-triangle vertex shader with PS_AppendSprites.
 * RenderSprites uses the file's own vertex, geometry and pixel shaders, so only the append pass
 * depends on triShaders. The constructor gets triShaders from the device's factory, and Dispose
 * releases it there before disposing the four owned shaders.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{

    [ComVisible(false), ShaderCollection("Post : Bokeh", SchaderCollectionStorage.PreferShared)]
    public sealed class BokehShaders : IDisposable
    {
        const string baseEffectPath = "/fx/scene/postprocessing/";

        readonly Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Only GetPipelineState_AppendSprites reads this. It is released through the factory in
        /// Dispose.
        /// </summary>
        FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + "/Bokeh.fx", "PS_AppendSprites", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_appendsprites;

        [ShaderDescriptor(baseEffectPath + "/Bokeh.fx", "VS_Sprite", ShaderByteCodeType.VertexShader)]
        VertexShaderResource vs_sprites;

        [ShaderDescriptor(baseEffectPath + "/Bokeh.fx", "GS_Sprite", ShaderByteCodeType.GeometryShader)]
        GeometryShaderResource gs_sprites;

        [ShaderDescriptor(baseEffectPath + "/Bokeh.fx", "PS_Sprite", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_sprites;

        public PipelineState GetPipelineState_AppendSprites()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_appendsprites);
        }

        public PipelineState GetPipelineState_RenderSprites()
        {
            // Does not use the full-screen triangle. It builds a vertex-geometry-pixel pipeline
            // from the three sprite shaders.
            return PipelineState.VS_GS_PS(vs_sprites, gs_sprites, ps_sprites);
        }

        public BokehShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose()
        {
            // Gives back the factory-created collection first, then disposes the shaders this
            // class owns.
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDispose(ref ps_appendsprites);
            Utilities.SafeDispose(ref ps_sprites);
            Utilities.SafeDispose(ref gs_sprites);
            Utilities.SafeDispose(ref vs_sprites);
        }
    }
}
