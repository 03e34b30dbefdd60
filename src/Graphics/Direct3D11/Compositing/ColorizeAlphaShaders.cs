/*
 * Selects one of four colorize-alpha pixel shader variants from two flags and pairs it with the
 * shared full-screen-triangle vertex shader, with a separate array for the masked build. The
 * triangle shaders are borrowed from the device's shader collection factory in the constructor and
 * returned to it in Dispose, which also disposes every entry of both pixel shader arrays.
 */
namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    [ShaderCollection("Colorize alpha", SchaderCollectionStorage.PreferIsolated)]
    public sealed class ColorizeAlphaShaders : IDisposable
    {
        private const string baseEffectPath = @"/fx/compositing/effects/";
        private Direct3D11GraphicsDevice graphicsDevice;
        private FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + @"/ColorizeAlpha.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("APPLY_LUMINANCE_ALPHA", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("MULTIPLY_LUMINANCE", ShaderBoolMacro.Mode.ZeroOne)]
        private PixelShaderResource[] pixelShaders;

        /// <summary>
        /// Mirrors the pixelShaders descriptor, with USE_MASK fixed to 1.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + @"/ColorizeAlpha.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("USE_MASK", "1")]
        [ShaderBoolMacro("APPLY_LUMINANCE_ALPHA", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("MULTIPLY_LUMINANCE", ShaderBoolMacro.Mode.ZeroOne)]
        private PixelShaderResource[] pixelShaders_mask;

        public PipelineState GetPipelineState(bool preGray, bool applyAlpha)
        {
            // The index packs the two flags: applyAlpha adds 2 and preGray adds 1, so the result
            // runs from 0 to 3 and each array needs at least four entries; preGray true with
            // applyAlpha false gives 1, and both true gives 3.
            var index = 0;
            if (applyAlpha)
            {
                index = 2;
            }

            if (preGray)
            {
                ++index;
            }

            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.pixelShaders[index]);
        }

        public PipelineState GetPipelineStateMask(bool preGray, bool applyAlpha)
        {
            // Same packing as GetPipelineState, so the same flags pick the same position in the
            // masked array.
            var index = 0;
            if (applyAlpha)
            {
                index = 2;
            }

            if (preGray)
            {
                ++index;
            }

            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.pixelShaders_mask[index]);
        }

        public ColorizeAlphaShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.triShaders);
            pixelShaders.SafeDisposeAll();
            pixelShaders_mask.SafeDisposeAll();
        }
    }
}
