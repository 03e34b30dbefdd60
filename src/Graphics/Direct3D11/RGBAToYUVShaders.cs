/*
 * Wraps the two pixel shaders of RGB2YUV.fx, entry points PS_444 and PS_422, and combines each
 * with the full-screen-triangle vertex shader of a FullScreenTriangleShaders collection borrowed
 * from the device factory. Callers get a ready pipeline state from GetPipelineState_444 or
 * GetPipelineState_422, and both depend on the constructor having set triShaders. Dispose releases
 * the borrowed collection and disposes both pixel shaders.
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

    [ShaderCollection("rgb to yuv", SchaderCollectionStorage.PreferIsolated)]
    [ComVisible(false)]
    public sealed class RGBAToYUVShaders : IDisposable
    {
        const String baseEffectPath = "/fx/converters/";

        Direct3D11GraphicsDevice graphicsDevice;
        FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + "/RGB2YUV.fx", "PS_444", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps444;

        /// <summary>
        /// Compiled with the USE_MASK macro set to 1, which the PS_444 variant does not have.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "/RGB2YUV.fx", "PS_422", ShaderByteCodeType.PixelShader)]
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

        public RGBAToYUVShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            triShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        /// <summary>
        /// The triangle shaders came from the factory, so they go back through Release; only this
        /// class's own pixel shaders are disposed.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref ps444);
            SeldaVik.Core.Utilities.SafeDispose(ref ps_422);
        }
    }
}
