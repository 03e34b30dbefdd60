/*
 * Declares the wave and pattern pixel shader variants from Waves.fx, with one variant per Mode
 * value, each paired at lookup time with the shared full-screen triangle vertex shader. The two
 * arrays use the same entry point and PATTERN_MODE range. They differ only in that ps_alpha also
 * carries the APPLY_ALPHA macro set to 1. Neither array is assigned in this class; the constructor
 * obtains the shared vertex shader collection, and Dispose releases it and disposes both arrays.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;
using System.Runtime.InteropServices;


namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    /// <summary>
    /// Wave parameter pixel shaders
    /// </summary>
    [ComVisible(false)]
    [ShaderCollection("Waves", SchaderCollectionStorage.PreferIsolated)]
    public sealed class WaveShaders : IDisposable
    {
        /// <summary>
        /// Each member is cast to int to index ps and ps_alpha, so Spiral1 selects element 12; the
        /// member order therefore fixes the indices.
        /// </summary>
        public enum Mode
        {
            Horizontal,
            Vertical,
            Circular,
            Square,
            HorizontalCenter,
            VerticalCenter,
            DiagonalWave,
            DiagonalWaveCenter,
            RGrid,
            RGridCenter,
            SquareGridCenter,
            RotateFlower,
            Spiral1,
            Spiral2,
            Triangle,
            Pentagon,
            Hexagon
        }

        #region Shared baseEffectPath

        const string baseEffectPath = "/fx/compositing/generators/";

        #endregion

        #region shaders

        private Direct3D11GraphicsDevice graphicsDevice;
        private FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + "/Waves.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("PATTERN_MODE", typeof(Mode))]
        private PixelShaderResource[] ps;

        [ShaderDescriptor(baseEffectPath + "/Waves.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("PATTERN_MODE", typeof(Mode))]
        [ShaderMacro("APPLY_ALPHA", "1")]
        private PixelShaderResource[] ps_alpha;

        #endregion

        public PipelineState GetPipelineState(Mode mode)
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, this.ps[(int)mode]);
        }

        public PipelineState GetPipelineStateAlpha(Mode mode)
        {
            // This is the same lookup as GetPipelineState, but it reads from the variant set
            // compiled with APPLY_ALPHA.
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, this.ps_alpha[(int)mode]);
        }

        #region ctor

        public WaveShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDisposeAll(this.ps);
            Utilities.SafeDisposeAll(this.ps_alpha);
        }
        #endregion
    }
}
