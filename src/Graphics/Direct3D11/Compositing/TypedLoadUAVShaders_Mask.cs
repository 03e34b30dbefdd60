/*
 * Holds one vertex shader and three arrays of full-screen blend pixel shaders, all compiled with
 * ALPHAMASK_TEXTURE set to 1, one array for each entry point of TypedLoadBlender.fx.
 * GetPipelineState chooses the array by AlphaFetchMode and the element by the integer value of
 * ColorBlendMode, then pairs it with the vertex shader. Unlike the converter collections, this one
 * borrows no other collection, and Dispose disposes the vertex shader and all three arrays.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;
namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    [ShaderCollection("Blenders with opacity mask support", SchaderCollectionStorage.PreferIsolated)]
    [ComVisible(false)]
    public sealed class TypedLoadUAVShaders_Mask : IDisposable
    {
        const String basePath = "/fx/compositing/";
        const String baseBlendPath = "/fx/compositing/blends/";

        [ShaderDescriptor(basePath+ "/VertexTransform.fx", "VS", ShaderByteCodeType.VertexShader)]
        VertexShaderResource fullScreenTriangle;

        /// <summary>
        /// Indexed by (int)ColorBlendMode in GetPipelineState, so its entries line up with that
        /// enum's values. This array serves any AlphaFetchMode other than Previous and Self.
        /// </summary>
        [ShaderDescriptor(baseBlendPath+ "/TypedLoadBlender.fx", "PS_Blend", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        [ShaderMacro("ALPHAMASK_TEXTURE", "1")]
        PixelShaderResource[] ps_standardblend_constant;

        /// <summary>
        /// Used when AlphaFetchMode is Previous.
        /// </summary>
        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend_First", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        [ShaderMacro("ALPHAMASK_TEXTURE", "1")]
        PixelShaderResource[] ps_standardblend_previous;

        /// <summary>
        /// Used when AlphaFetchMode is Self.
        /// </summary>
        [ShaderDescriptor(baseBlendPath + "/TypedLoadBlender.fx", "PS_Blend_Second", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("BLEND_MODE", typeof(ColorBlendMode))]
        [ShaderMacro("ALPHAMASK_TEXTURE", "1")]
        PixelShaderResource[] ps_standardblend_self;


        public VertexShaderResource VS_FullScreenTriangle
        {
            get { return fullScreenTriangle; }
        }

        /// <summary>
        /// Example: Self with a blend mode whose integer value is 2 returns the vertex shader
        /// paired with ps_standardblend_self[2]. A blend mode value past the end of the array
        /// throws IndexOutOfRangeException.
        /// </summary>
        public PipelineState GetPipelineState(ColorBlendMode colorBlendMode, AlphaFetchMode alphaFetchMode)
        {
            if (alphaFetchMode == AlphaFetchMode.Previous)
                return PipelineState.VSPS(fullScreenTriangle, ps_standardblend_previous[(int)colorBlendMode]);
            else if (alphaFetchMode == AlphaFetchMode.Self)
                return PipelineState.VSPS(fullScreenTriangle, ps_standardblend_self[(int)colorBlendMode]);
            else
                return PipelineState.VSPS(fullScreenTriangle, ps_standardblend_constant[(int)colorBlendMode]);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref fullScreenTriangle);
            SeldaVik.Core.Utilities.SafeDisposeAll(ps_standardblend_constant);
            SeldaVik.Core.Utilities.SafeDisposeAll(ps_standardblend_previous);
            SeldaVik.Core.Utilities.SafeDisposeAll(ps_standardblend_self);
        }
    }
}
