/*
 * Pairs the shared full-screen-triangle vertex shader with an FXAA pixel shader chosen by quality
 * preset. The pixel shaders are declared over FXAA_PRESET ranging across FxaaQuality, and Dispose
 * returns the borrowed triangle shaders and disposes all of them.
 */
namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    [ShaderCollection("Fxaa", SchaderCollectionStorage.PreferIsolated)]
    public sealed class FxaaShaders : IDisposable
    {
        const string baseEffectPath = @"/fx/scene/postprocessing/";

        /// <summary>
        /// Values run from 0 to 4 with no gaps, so casting a quality to int gives the array
        /// position directly.
        /// </summary>
        public enum FxaaQuality
        {
            Lowest = 0,
            Low,
            Medium,
            High,
            Highest,
        }

        Direct3D11GraphicsDevice graphicsDevice;
        FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + @"/fxaa.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("FXAA_PRESET", typeof(FxaaQuality))]
        PixelShaderResource[] pixelShaders;

        public PipelineState GetPipelineState(FxaaQuality quality)
        {
            // Highest, for example, casts to 4 and picks the fifth shader.
            var pixelShader = this.pixelShaders[(int)quality];
            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, pixelShader);
        }

        public FxaaShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.triShaders);
            this.pixelShaders.SafeDisposeAll();
        }
    }
}
