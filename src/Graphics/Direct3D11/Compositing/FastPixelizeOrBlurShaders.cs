/*
 * Supplies the plain and masked pixel shaders for the mip-based pixelize or blur pass, each paired
 * with the full-screen triangle vertex shader as a pipeline state. The triangle shaders are
 * requested from the device's factory in default storage at construction and handed back to the
 * factory on dispose, while the two pixel shaders are disposed here.
 */
namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Pixel shader for the mip-based pixelize or blur effect, in plain and masked forms.
    /// </summary>
    [ComVisible(false)]
    [ShaderCollection("Fast blur", SchaderCollectionStorage.PreferIsolated)]
    public sealed class FastPixelizeOrBlurShaders : IDisposable
    {
        private const string baseEffectPath = @"/fx/compositing/effects/";
        private Direct3D11GraphicsDevice graphicsDevice;
        private FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + @"/FastPixelizeOrBlur.fx", "PS", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps;

        /// <summary>
        /// Same entry point compiled with USE_MASK set to 1.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + @"/FastPixelizeOrBlur.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("USE_MASK", "1")]
        private PixelShaderResource ps_mask;

        /// <summary>
        /// Both getters use the same vertex shader, so the two states differ only in whether
        /// USE_MASK was compiled in.
        /// </summary>
        public PipelineState GetPipelineState()
        {
            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.ps);
        }

        /// <summary>
        /// FastPixelizeOrBlurEffect passes this state to the effect holder together with the mask
        /// properties.
        /// </summary>
        public PipelineState GetPipelineStateMask()
        {
            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.ps_mask);
        }

        public FastPixelizeOrBlurShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        /// <summary>
        /// Shared triangle shaders are released; owned pixel shaders are disposed.
        /// </summary>
        public void Dispose()
        {
            // Released rather than disposed, since other collections may share these
            // default-storage triangle shaders.
            this.graphicsDevice.ShaderCollectionFactory.Release(this.triShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref this.ps);
            SeldaVik.Core.Utilities.SafeDispose(ref this.ps_mask);
        }
    }
}
