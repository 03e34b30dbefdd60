/*
 * Holds a shared full-screen vertex shader and three arrays of pixel shader variants compiled from
 * the simple blender source, one array per pixel entry point. GetPipelineState uses the alpha
 * fetch mode to pick the array and the blend mode value to pick the element, then pairs that pixel
 * shader with the vertex shader. The collection prefers isolated storage, and Dispose releases the
 * vertex shader and then every variant in the three arrays.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    /// <summary>
    /// Same layout as the typed-load sets but built from the simple blender source.
    /// </summary>
    [ShaderCollection("Simple blends", SchaderCollectionStorage.PreferIsolated)]
    [ComVisible(false)]
    public sealed class SimpleBlendShaders : IDisposable
    {
        private const string basePath = "/fx/compositing/";
        private const string baseBlendPath = "/fx/compositing/blends/";

        /// <summary>
        /// basePath plus "/VertexTransform.fx" gives "/fx/compositing//VertexTransform.fx", the
        /// same vertex shader path that every other compositing set declares.
        /// </summary>
        [ShaderDescriptor(basePath + "/VertexTransform.fx", "VS", ShaderByteCodeType.VertexShader)]
        private VertexShaderResource fullScreenTriangle;

        /// <summary>
        /// The BLEND_MODE range over ColorBlendMode yields one element per blend mode, so the array
        /// length follows the enum.
        /// </summary>
        [ShaderDescriptor(baseBlendPath + "/SimpleBlender.fx", "PS_Blend", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        private PixelShaderResource[] ps_standardblend_constant;

        /// <summary>
        /// The PS_Blend_First entry point, read only when the alpha mode is Previous.
        /// </summary>
        [ShaderDescriptor(baseBlendPath + "/SimpleBlender.fx", "PS_Blend_First", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        private PixelShaderResource[] ps_standardblend_previous;

        /// <summary>
        /// The PS_Blend_Second entry point, read only when the alpha mode is Self.
        /// </summary>
        [ShaderDescriptor(baseBlendPath + "/SimpleBlender.fx", "PS_Blend_Second", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        private PixelShaderResource[] ps_standardblend_self;

        /// <summary>
        /// Returns the same vertex shader that every pipeline from GetPipelineState is paired with.
        /// </summary>
        public VertexShaderResource VS_FullScreenTriangle
        {
            get { return this.fullScreenTriangle; }
        }

        /// <summary>
        /// Constant is the fallback for any alpha fetch mode other than Previous or Self.
        /// </summary>
        public PipelineState GetPipelineState(ColorBlendMode colorBlendMode, AlphaFetchMode alphaFetchMode)
        {
            if (alphaFetchMode == AlphaFetchMode.Previous)
            {
                // Casting the blend mode to int assumes enum values run from zero without gaps,
                // matching the array built from the enum range.
                return PipelineState.VSPS(this.fullScreenTriangle, this.ps_standardblend_previous[(int)colorBlendMode]);
            }
            else if (alphaFetchMode == AlphaFetchMode.Self)
            {
                // For example, Self with a blend mode whose value is 2 returns the vertex shader
                // paired with ps_standardblend_self[2].
                return PipelineState.VSPS(this.fullScreenTriangle, this.ps_standardblend_self[(int)colorBlendMode]);
            }
            else
            {
                // Any AlphaFetchMode value added later also lands here unless a branch is added
                // for it.
                return PipelineState.VSPS(this.fullScreenTriangle, this.ps_standardblend_constant[(int)colorBlendMode]);
            }
        }

        /// <summary>
        /// Releases the vertex shader first, then each variant in the three arrays.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref this.fullScreenTriangle);
            Utilities.SafeDisposeAll(this.ps_standardblend_constant);
            Utilities.SafeDisposeAll(this.ps_standardblend_previous);
            Utilities.SafeDisposeAll(this.ps_standardblend_self);
        }
    }
}
