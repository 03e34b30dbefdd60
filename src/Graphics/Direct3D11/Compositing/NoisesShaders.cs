/*
 * Declares a collection of noise-generating pixel shaders, each drawn with a shared full-screen
 * triangle vertex shader. Each PixelShaderResource array field is annotated with an entry point in
 * Noises.fx and an enum macro range over Mode. None of these arrays is assigned in this class
 * itself. The GetPipelineState methods pick a variant by casting the mode to an int index. The
 * constructor obtains the full-screen triangle collection from the device's factory, and Dispose
 * releases it and disposes every entry of the four arrays.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;
using System.Runtime.InteropServices;


namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    /// <summary>
    /// Noises parameter pixel shaders
    /// </summary>
    [ComVisible(false)]
    [ShaderCollection("Noises", SchaderCollectionStorage.PreferIsolated)]
    public sealed class NoisesShaders : IDisposable
    {
        /// <summary>
        /// Mode is named in each field's ShaderEnumMacroRange and is also cast to int as the array
        /// index, so Worley selects element 3 of each array; inserting a member in the middle moves
        /// every later index.
        /// </summary>
        public enum Mode
        {
            Perlin_1,
            Perlin_Iq,
            Billow,
            Worley,
            RidgedMulti,
            VoronoiFlat,
            VoronoiDistance
        }

        #region Shared baseEffectPath

        const string baseEffectPath = "/fx/compositing/generators/";

        #endregion

        #region shaders

        private Direct3D11GraphicsDevice graphicsDevice;
        private FullScreenTriangleShaders triShaders;

        /// <summary>
        /// All four fields use the same file and the same NOISE_MODE range, and differ only in
        /// entry point: PS_SingleChannel, PS, PS_Gradient and PS_GradientAlpha.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "/Noises.fx", "PS_SingleChannel", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("NOISE_MODE", typeof(Mode))]
        private PixelShaderResource[] ps_singleChannel;

        [ShaderDescriptor(baseEffectPath + "/Noises.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("NOISE_MODE", typeof(Mode))]
        private PixelShaderResource[] ps_multiChannel;

        [ShaderDescriptor(baseEffectPath + "/Noises.fx", "PS_Gradient", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("NOISE_MODE", typeof(Mode))]
        private PixelShaderResource[] ps_gradient;

        [ShaderDescriptor(baseEffectPath + "/Noises.fx", "PS_GradientAlpha", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("NOISE_MODE", typeof(Mode))]
        private PixelShaderResource[] ps_gradientAlpha;

        #endregion

        public PipelineState GetPipelineState_SingleChannel(Mode mode)
        {
            // The vertex shader comes from the shared triShaders collection, so every returned
            // state pairs the same full-screen triangle with a per-mode pixel shader.
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, this.ps_singleChannel[(int)mode]);
        }

        public PipelineState GetPipelineState(Mode mode)
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, this.ps_multiChannel[(int)mode]);
        }

        public PipelineState GetPipelineState_Gradient(Mode mode)
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, this.ps_gradient[(int)mode]);
        }

        public PipelineState GetPipelineState_GradientAlpha(Mode mode)
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, this.ps_gradientAlpha[(int)mode]);
        }

        #region ctor

        public NoisesShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            // The shared collection is requested with Default storage, unlike this class's own
            // PreferIsolated attribute, and Dispose hands it back through Release instead of
            // disposing it directly.
            triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDisposeAll(this.ps_singleChannel);
            Utilities.SafeDisposeAll(this.ps_multiChannel);
            Utilities.SafeDisposeAll(this.ps_gradient);
            Utilities.SafeDisposeAll(this.ps_gradientAlpha);
        }

        #endregion
    }
}
