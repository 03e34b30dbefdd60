/*
 * Builds the pipeline states for two full-screen passes that reset alpha, one keyed to the stencil
 * and one to depth. Each pass pairs its own pixel shader with one shared full-screen triangle
 * vertex shader. The constructor takes that vertex shader collection from the device's factory,
 * and the pixel shader fields are set only through their descriptor attributes, not assigned here.
 * Dispose hands the collection back and disposes both pixel shaders, so no pipeline state should
 * be requested after it.
 */
using System;
using System.Runtime.InteropServices;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ShaderCollection( name: "Post : Reset Alpha" , storage: SchaderCollectionStorage.PreferShared )]
    [ComVisible( false )]
    public sealed class ResetAlphaShaders : IDisposable {
        /// <summary>
        /// Both descriptors add the same effect file to this path and differ only in their entry
        /// point.
        /// </summary>
        const String baseEffectPath = "/fx/scene/postprocessing/";
        Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// The full-screen triangle vertex shader comes from a shared collection that must be
        /// released in Dispose.
        /// </summary>
        FullScreenTriangleShaders triShaders;

        [ShaderDescriptor( effectPath: baseEffectPath + "/ResetAlpha.fx" , entryPoint: "PS_Stencil" , shaderType: ShaderByteCodeType.PixelShader )]
        private PixelShaderResource ps_stencil;

        [ShaderDescriptor( effectPath: baseEffectPath + "/ResetAlpha.fx" , entryPoint: "PS_Depth" , shaderType: ShaderByteCodeType.PixelShader )]
        private PixelShaderResource ps_depth;
        
        /// <summary>
        /// Both pipelines share the full-screen vertex shader and differ only in the pixel shader.
        /// </summary>
        public PipelineState GetPipelineState_Stencil() {
            return PipelineState.VSPS( this.triShaders.VS_FullScreenTriangle_Position_UV , this.ps_stencil );
        }

        public PipelineState GetPipelineState_Depth() {
            return PipelineState.VSPS( this.triShaders.VS_FullScreenTriangle_Position_UV , this.ps_depth );
        }

        public ResetAlphaShaders( Direct3D11GraphicsDevice graphicsDevice ) {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>( SchaderCollectionStorage.Default );
        }

        public void Dispose() {
            // The collection came from the factory, so it is returned there, while the pixel
            // shaders are disposed directly.
            this.graphicsDevice.ShaderCollectionFactory.Release( this.triShaders );
            Core.Utilities.SafeDispose( ref ps_stencil );
            Core.Utilities.SafeDispose( ref ps_depth );
        }
    }
}
