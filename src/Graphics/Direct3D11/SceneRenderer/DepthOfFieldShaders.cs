/*
 * Provides one full-screen pixel shader from DepthOfField_Disc.fx, paired with the shared
 * full-screen-triangle vertex shader. The constructor gets that vertex shader collection from the
 * device's factory, and Dispose releases it and disposes the pixel shader.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{

    [ComVisible(false), ShaderCollection("Post : Depth of field", SchaderCollectionStorage.PreferShared)]
    public sealed class DepthOfFieldShaders : IDisposable
    {
        const string baseEffectPath = "/fx/scene/postprocessing/";

        Direct3D11GraphicsDevice graphicsDevice;
        FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + "/DepthOfField_Disc.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps;

        public PipelineState GetPipelineState()
        {
            // Valid only after the constructor has set triShaders and before Dispose releases it.
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps);
        }

        public DepthOfFieldShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDispose(ref ps);
        }
    }
}
