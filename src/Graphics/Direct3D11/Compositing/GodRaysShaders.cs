/*
 * Returns a god-rays pipeline state that pairs the shared full-screen-triangle vertex shader with
 * a pixel shader chosen by sample count, from an array declared over the NUM_SAMPLES macro ranging
 * across SampleCount. The triangle shaders are borrowed in the constructor and released in
 * Dispose, which also disposes the array.
 */
namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    [ShaderCollection("God rays", SchaderCollectionStorage.PreferIsolated)]
    public sealed class GodRaysShaders : IDisposable
    {
        /// <summary>
        /// The values are the sample counts themselves, not positions, so they cannot be used as
        /// array indices directly.
        /// </summary>
        public enum SampleCount
        {
            Eight = 8,
            Sixteen = 16,
            ThirtyTwo = 32,
            SixtyFour = 64
        }

        private const string baseEffectPath = @"/fx/compositing/effects/";
        private Direct3D11GraphicsDevice graphicsDevice;
        private FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + @"/GodRays.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("NUM_SAMPLES", typeof(SampleCount))]
        private PixelShaderResource[] ps;

        public PipelineState GetPipelineState(SampleCount sampleCount)
        {
            // Maps counts to positions: Sixteen gives 1, ThirtyTwo 2, SixtyFour 3, and Eight or
            // any other value stays at 0.
            var index = 0;
            if (sampleCount == SampleCount.Sixteen)
            {
                index = 1;
            }
            else if (sampleCount == SampleCount.SixtyFour)
            {
                index = 3;
            }
            else if (sampleCount == SampleCount.ThirtyTwo)
            {
                index = 2;
            }

            return PipelineState.VSPS(
                this.triShaders.VS_FullScreenTriangle_Position_UV,
                this.ps[index]);
        }

        public GodRaysShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.triShaders);
            this.ps.SafeDisposeAll();
        }
    }
}
