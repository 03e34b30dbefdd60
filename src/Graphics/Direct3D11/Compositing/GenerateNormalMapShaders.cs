/*
 * Provides pipeline states for normal-map generation, pairing the shared full-screen-triangle
 * vertex shader with either a multi-channel pixel shader chosen by color channel or one pixel
 * shader for the single-channel entry point. The triangle shaders are borrowed from the device's
 * factory in the constructor and released in Dispose, which also disposes the multi-channel array
 * and the single shader.
 */
namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    [ShaderCollection("Generate Normal Map", SchaderCollectionStorage.PreferIsolated)]
    public sealed class GenerateNormalMapShaders : IDisposable
    {
        const string baseEffectPath = @"/fx/compositing/effects/";

        Direct3D11GraphicsDevice graphicsDevice;
        FullScreenTriangleShaders triShaders;

        /// <summary>
        /// Declared over the CHANNEL_MODE macro ranging across ColorChannel;
        /// GetPipelineStateMultiChannel indexes it by the channel's integer value.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + @"/GenerateNormalMap.fx", "PS_MultiChannel", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("CHANNEL_MODE", typeof(ColorChannel))]
        PixelShaderResource[] pixelShaders_multichannel;

        /// <summary>
        /// No macro here, so this is a single shader rather than an array.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + @"/GenerateNormalMap.fx", "PS_SingleChannel", ShaderByteCodeType.PixelShader)]
        PixelShaderResource pixelShader_singleChannel;

        public GenerateNormalMapShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        public PipelineState GetPipelineStateMultiChannel(ColorChannel colorChannel)
        {
            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.pixelShaders_multichannel[(int)colorChannel]);
        }

        public PipelineState GetPipelineStateSingleChannel()
        {
            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.pixelShader_singleChannel);
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.triShaders);
            this.pixelShaders_multichannel.SafeDisposeAll();
            SeldaVik.Core.Utilities.SafeDispose(ref this.pixelShader_singleChannel);
        }
    }
}
