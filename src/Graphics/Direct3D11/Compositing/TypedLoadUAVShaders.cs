/*
 * Supplies a full-screen vertex shader and three arrays of pixel shader variants compiled from the
 * typed-load blender source with no extra macros. Each array belongs to one pixel entry point and
 * holds one element per blend mode. GetPipelineState pairs the vertex shader with the element
 * chosen by alpha mode and blend mode. The mixer obtains this set through the shader collection
 * factory, releases it there in its own Dispose, and draws with it while the target is bound as an
 * unordered view.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    /// <summary>
    /// Used by the mixer for layers with neither mask nor lookup texture.
    /// </summary>
    [ShaderCollection("Blenders basic", SchaderCollectionStorage.PreferIsolated)]
    [ComVisible(false)]
    public sealed class TypedLoadUAVShaders : IDisposable
    {
        private const string basePath = "/fx/compositing/";
        private const string baseBlendPath = "/fx/compositing/blends/";

        [ShaderDescriptor(basePath + "/VertexTransform.fx", "VS", ShaderByteCodeType.VertexShader)]
        private VertexShaderResource fullScreenTriangle;

        /// <summary>
        /// Unlike the lookup and mask sets built from this same source file, no LOOKUP_TEXTURE or
        /// ALPHAMASK_TEXTURE macro is set on these variants.
        /// </summary>
        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        private PixelShaderResource[] ps_standardblend_constant;

        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend_First", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        private PixelShaderResource[] ps_standardblend_previous;

        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend_Second", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        private PixelShaderResource[] ps_standardblend_self;

        /// <summary>
        /// Returns the vertex shader that every returned pipeline shares.
        /// </summary>
        public VertexShaderResource VS_FullScreenTriangle
        {
            get { return this.fullScreenTriangle; }
        }

        /// <summary>
        /// Previous selects the PS_Blend_First entry point and Self selects PS_Blend_Second; any
        /// other alpha mode uses PS_Blend.
        /// </summary>
        public PipelineState GetPipelineState(ColorBlendMode colorBlendMode, AlphaFetchMode alphaFetchMode)
        {
            if (alphaFetchMode == AlphaFetchMode.Previous)
            {
                // The index comes straight from the enum value, so a blend mode outside the
                // compiled range fails here.
                return PipelineState.VSPS(this.fullScreenTriangle, this.ps_standardblend_previous[(int)colorBlendMode]);
            }
            else if (alphaFetchMode == AlphaFetchMode.Self)
            {
                // For example, a layer with AlphaFetchMode.Self and a blend mode of value 3 gets
                // ps_standardblend_self[3].
                return PipelineState.VSPS(this.fullScreenTriangle, this.ps_standardblend_self[(int)colorBlendMode]);
            }
            else
            {
                // Every alpha mode other than Previous and Self reaches this branch, so it acts as
                // the default.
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
