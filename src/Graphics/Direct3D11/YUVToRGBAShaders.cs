/*
 * Holds the two pixel shaders of YUV2RGB.fx, entry points PS_444 and PS_422, each paired with the
 * full-screen-triangle vertex shader of a collection borrowed from the device factory. This
 * mirrors the RGB-to-YUV collection in the opposite direction. The constructor must run before
 * either getter so triShaders is set, and Dispose returns the borrowed collection before disposing
 * both pixel shaders.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    using SeldaVik.Graphics.Direct3D11.Compositing;

    [ShaderCollection("YUV to rgb", SchaderCollectionStorage.PreferIsolated)]
    [ComVisible(false)]
    public sealed class YUVToRGBAShaders : IDisposable
    {
        const String baseEffectPath = "/fx/converters/";

        Direct3D11GraphicsDevice graphicsDevice;
        FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + "/YUV2RGB.fx", "PS_444", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps444;

        /// <summary>
        /// Only this variant carries the USE_MASK macro set to 1.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "/YUV2RGB.fx", "PS_422", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("USE_MASK", "1")]
        PixelShaderResource ps_422;

        public PipelineState GetPipelineState_444()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps444);
        }

        public PipelineState GetPipelineState_422()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_422);
        }

        public YUVToRGBAShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            triShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        /// <summary>
        /// Release hands the shared triangle collection back to the factory; the pixel shaders
        /// belong to this object and are disposed.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref ps444);
            SeldaVik.Core.Utilities.SafeDispose(ref ps_422);
        }
    }
}
