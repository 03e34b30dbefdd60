/*
 * Provides a full-screen vertex shader and three arrays of pixel shader variants compiled from the
 * typed-load blender source with both ALPHAMASK_TEXTURE and LOOKUP_TEXTURE set. Each array covers
 * one pixel entry point, with one element per blend mode. GetPipelineState pairs the vertex shader
 * with the element chosen by alpha mode and blend mode. The mixer selects this set only when the
 * mask and lookup are each enabled on both the source and the layer, and the layout is not packed.
 * Packed layouts use a separate set.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    /// <summary>
    /// Used when both mask and unpacked lookup are enabled; it reads the layout from slot 1 and the
    /// mask from slot 2.
    /// </summary>
    [ShaderCollection("Blenders with uv map and mask", SchaderCollectionStorage.PreferIsolated)]
    [ComVisible(false)]
    public sealed class TypedLoadUAVShaders_LookupMask : IDisposable
    {
        private const string basePath = "/fx/compositing/";
        private const string baseBlendPath = "/fx/compositing/blends/";

        [ShaderDescriptor(basePath + "/VertexTransform.fx", "VS", ShaderByteCodeType.VertexShader)]
        private VertexShaderResource fullScreenTriangle;

        /// <summary>
        /// Both macros are set on each of the three arrays, so the mixer must have the layout bound
        /// in slot 1 and the mask in slot 2 before drawing with any variant here.
        /// </summary>
        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        [ShaderMacro("ALPHAMASK_TEXTURE", "1")]
        [ShaderMacro("LOOKUP_TEXTURE", "1")]
        private PixelShaderResource[] ps_standardblend_constant;

        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend_First", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        [ShaderMacro("ALPHAMASK_TEXTURE", "1")]
        [ShaderMacro("LOOKUP_TEXTURE", "1")]
        private PixelShaderResource[] ps_standardblend_previous;

        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend_Second", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        [ShaderMacro("ALPHAMASK_TEXTURE", "1")]
        [ShaderMacro("LOOKUP_TEXTURE", "1")]
        private PixelShaderResource[] ps_standardblend_self;

        /// <summary>
        /// Returns the vertex shader shared by every returned pipeline.
        /// </summary>
        public VertexShaderResource VS_FullScreenTriangle
        {
            get { return this.fullScreenTriangle; }
        }

        /// <summary>
        /// Chooses the entry point by alpha mode and the variant by blend mode, as in the basic
        /// set.
        /// </summary>
        public PipelineState GetPipelineState(ColorBlendMode colorBlendMode, AlphaFetchMode alphaFetchMode)
        {
            // Previous maps to PS_Blend_First, Self to PS_Blend_Second, and any other mode falls
            // through to PS_Blend.
            if (alphaFetchMode == AlphaFetchMode.Previous)
            {
                return PipelineState.VSPS(this.fullScreenTriangle, this.ps_standardblend_previous[(int)colorBlendMode]);
            }
            else if (alphaFetchMode == AlphaFetchMode.Self)
            {
                // For example, Self with a blend mode of value 4 returns the vertex shader paired
                // with ps_standardblend_self[4].
                return PipelineState.VSPS(this.fullScreenTriangle, this.ps_standardblend_self[(int)colorBlendMode]);
            }
            else
            {
                // The index comes straight from the enum value, so the enum must keep running from
                // zero without gaps to match the compiled range.
                return PipelineState.VSPS(this.fullScreenTriangle, this.ps_standardblend_constant[(int)colorBlendMode]);
            }
        }

        /// <summary>
        /// Releases the vertex shader, then every variant in the three arrays.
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
