/*
 * Pairs one shared full-screen-triangle vertex shader with a color-matrix pixel shader, in a plain
 * and a masked variant, and returns each pair as a pipeline state. The constructor borrows the
 * triangle shaders from the device's shader collection factory. Dispose hands them back to that
 * factory and disposes both pixel shaders.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    [ComVisible(false)]
    [ShaderCollection("Color matrix compositing", SchaderCollectionStorage.PreferIsolated)]
    public sealed class ColorMatrixShader : IDisposable
    {
        private const string baseEffectPath = @"/fx/compositing/effects/";
        private Direct3D11GraphicsDevice graphicsDevice;
        private FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + @"/ColorMatrix.fx", "PS", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps;

        /// <summary>
        /// Same effect file and entry point as ps; the only difference is the USE_MASK macro set to
        /// 1, and GetPipelineStateMask returns this one.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + @"/ColorMatrix.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("USE_MASK", "1")]
        private PixelShaderResource ps_mask;

        public PipelineState GetPipelineState()
        {
            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.ps);
        }

        public PipelineState GetPipelineStateMask()
        {
            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.ps_mask);
        }

        public ColorMatrixShader(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.triShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref this.ps);
            SeldaVik.Core.Utilities.SafeDispose(ref this.ps_mask);
        }
    }
}
