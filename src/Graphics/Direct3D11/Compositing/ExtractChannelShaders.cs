/*
 * Returns a pipeline state that pairs the shared full-screen-triangle vertex shader with a
 * channel-extraction pixel shader chosen by color channel and by whether the single-channel or
 * all-channel entry point is wanted. Both arrays are declared over the EXTRACT_CHANNEL_INDEX macro
 * ranging across ColorChannel. Dispose returns the borrowed triangle shaders to the factory and
 * disposes every shader in both arrays.
 */
namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    [ShaderCollection("Extract channels", SchaderCollectionStorage.PreferIsolated)]
    public sealed class ExtractChannelShaders : IDisposable
    {
        const string baseEffectPath = @"/fx/compositing/effects/";

        Direct3D11GraphicsDevice graphicsDevice;
        FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + @"/ExtractChannel.fx", "PS_AllChannels", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("EXTRACT_CHANNEL_INDEX", typeof(ColorChannel))]
        PixelShaderResource[] pixelShaders_allchannels;

        [ShaderDescriptor(baseEffectPath + @"/ExtractChannel.fx", "PS_SingleChannel", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("EXTRACT_CHANNEL_INDEX", typeof(ColorChannel))]
        PixelShaderResource[] pixelShaders_singleChannels;

        public PipelineState GetPipelineState(ColorChannel colorChannel, bool singleChannel)
        {
            // The channel's integer value is used directly as the array position, so enum values
            // and array order must line up; a value outside the array's bounds throws
            // IndexOutOfRangeException.
            if (singleChannel)
            {
                return PipelineState.VSPS(
                    this.triShaders.VS_FullScreenTriangle_Position_UV,
                    this.pixelShaders_singleChannels[(int)colorChannel]);
            }
            else
            {
                return PipelineState.VSPS(
                    this.triShaders.VS_FullScreenTriangle_Position_UV,
                    this.pixelShaders_allchannels[(int)colorChannel]);
            }
        }

        public ExtractChannelShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.triShaders);
            this.pixelShaders_allchannels.SafeDisposeAll();
            this.pixelShaders_singleChannels.SafeDisposeAll();
        }
    }
}
