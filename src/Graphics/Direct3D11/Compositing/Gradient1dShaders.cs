/*
 * Bundles four pixel-shader variants from one gradient effect file and returns each one paired
 * with the shared full-screen-triangle vertex shader as a pipeline state. The constructor gets
 * that vertex-shader collection from the device's collection factory. Each getter combines it with
 * one of the four pixel-shader fields, which this class never assigns itself. Dispose hands the
 * collection back to the factory and disposes each pixel shader, so no getter should be called
 * afterwards.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Compositing {
    [ShaderCollection("Gradient 1d", SchaderCollectionStorage.PreferIsolated)]
    [ComVisible(false)]
    public sealed class Gradient1dShaders : IDisposable {
        Direct3D11GraphicsDevice graphicsDevice;
        FullScreenTriangleShaders triShaders;

        const string baseEffectPath = "/fx/compositing/effects/";

        /// <summary>
        /// Each descriptor names the effect file, an entry point and the shader stage; the four
        /// fields differ only in entry point.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "/Gradient1d.fx", "PS_PerChannel", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_perchannel;

        [ShaderDescriptor(baseEffectPath + "/Gradient1d.fx", "PS_Luminance", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_luminance;

        [ShaderDescriptor(baseEffectPath + "/Gradient1d.fx", "PS_SingleChannel", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_singlechannel;

        [ShaderDescriptor(baseEffectPath + "/Gradient1d.fx", "PS_SingleChannel_ToColor", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_singlechannel_tocolor;

        /// <summary>
        /// Every getter pairs the same position-and-UV full-screen-triangle vertex shader with one
        /// pixel shader; only the pixel shader changes between the four.
        /// </summary>
        public PipelineState GetPipelineState_PerChannel() {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_perchannel);
        }

        public PipelineState GetPipelineState_Luminance() {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_luminance);
        }

        public PipelineState GetPipelineState_SingleChannel() {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_singlechannel);
        }

        public PipelineState GetPipelineState_SingleChannel_ToColor() {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_singlechannel_tocolor);
        }

        public Gradient1dShaders(Direct3D11GraphicsDevice graphicsDevice) {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        #region IDisposable Members

        /// <summary>
        /// The vertex shaders came from the factory, so they are released back to it rather than
        /// disposed here.
        /// </summary>
        public void Dispose() {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref ps_perchannel);
            SeldaVik.Core.Utilities.SafeDispose(ref ps_luminance);
            SeldaVik.Core.Utilities.SafeDispose(ref ps_singlechannel);
            SeldaVik.Core.Utilities.SafeDispose(ref ps_singlechannel_tocolor);
        }

        #endregion

    }
}
