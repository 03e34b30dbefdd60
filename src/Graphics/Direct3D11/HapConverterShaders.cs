/*
 * Holds two pixel shaders from HapConverter.fx, entry points PS_RGB and PS_RGBA, the second
 * compiled with USE_MASK set to 1. Either one is paired with the full-screen-triangle vertex
 * shader of a collection borrowed at construction. GetPipelineState_RGB returns the PS_RGB pair
 * and GetPipelineState_RGBS returns the PS_RGBA pair. Dispose gives the borrowed collection back
 * to the factory and disposes both pixel shaders.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    using SeldaVik.Graphics.Direct3D11.Compositing;

    [ShaderCollection("HapQ support", SchaderCollectionStorage.PreferIsolated)]
    [ComVisible(false)]
    public sealed class HapConverterShaders : IDisposable
    {
        const String baseEffectPath = "/fx/converters/";

        Direct3D11GraphicsDevice graphicsDevice;
        FullScreenTriangleShaders triShaders;

        /// <summary>
        /// Neither pixel shader field is assigned in this class; the attributes give the file,
        /// entry point and stage for each.
        /// </summary>
        [ShaderDescriptor(baseEffectPath+ "/HapConverter.fx", "PS_RGB", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_rgb;

        [ShaderDescriptor(baseEffectPath + "/HapConverter.fx", "PS_RGBA", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("USE_MASK", "1")]
        PixelShaderResource ps_rgba;


        public PipelineState GetPipelineState_RGB()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_rgb);
        }

        public PipelineState GetPipelineState_RGBS()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_rgba);
        }

        public HapConverterShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            // Borrowed with default storage from the same factory, so Dispose hands it back
            // through Release rather than disposing it.
            triShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref ps_rgb);
            SeldaVik.Core.Utilities.SafeDispose(ref ps_rgba);
        }
    }
}
