/*
 * Holds the shaders for tessellated curve segments drawn with a single domain-shader entry point
 * and builds the pipeline for a set of options. The fields are not assigned here; their attributes
 * describe the effect files, entry points and macro variants. GetPipeline picks a domain-shader
 * variant from the geometry-shader presence and the colour and texturing flags, picks a matching
 * pixel shader, and combines them with the shared vertex and hull shaders and the renderer's
 * geometry shader.
 */
using System;
using System.Runtime.InteropServices;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11 { 
    [ComVisible( false )]
    public sealed class CurveSegmentShaders : IDisposable
    {
        const String baseVS = @"/fx/base/VS/";
        const String baseHS = @"/fx/base/HS/";
        const String baseDS = @"/fx/base/DS/";
        const String basePS = @"/fx/base/PS/";
        
        [ShaderDescriptor( effectPath: baseVS + "/VertexID.fx" , entryPoint: "VS" , shaderType: ShaderByteCodeType.VertexShader )]
        private VertexShaderResource vs;

        [ShaderDescriptor( effectPath: baseHS + "/LineTesselation.fx" , entryPoint: "HS" , shaderType: ShaderByteCodeType.HullShader )]
        private HullShaderResource hs;

        /// <summary>
        /// The variants are indexed by GetPipeline as 4·OUTPUT_CLIP_SPACE + 2·ENABLE_COLOR +
        /// OUTPUT_TEXCOORD, following the declared macro order.
        /// </summary>
        [ShaderDescriptor( effectPath: baseDS + "/CurveTesselation.fx" , entryPoint: "DS" , shaderType: ShaderByteCodeType.DomainShader )]
        [ShaderBoolMacro( "OUTPUT_CLIP_SPACE" , ShaderBoolMacro.Mode.ZeroOne )]
        [ShaderBoolMacro( "ENABLE_COLOR" , ShaderBoolMacro.Mode.ZeroOne )]
        [ShaderBoolMacro( "OUTPUT_TEXCOORD" , ShaderBoolMacro.Mode.ZeroOne )]
        private DomainShaderResource[] ds_screen;
        

        [ShaderDescriptor( effectPath: basePS + "/SolidColor.fx" , entryPoint: "PS_Constant" , shaderType: ShaderByteCodeType.PixelShader )]
        private PixelShaderResource ps_constant;

        [ShaderDescriptor( effectPath: basePS + "/SolidColor.fx" , entryPoint: "PS_Vertex_Constant_Multiply" , shaderType: ShaderByteCodeType.PixelShader )]
        private PixelShaderResource ps_attribute_constant_multiply;

        /// <summary>
        /// Index 1 has USE_COLOR_ATTRIBUTE on and is chosen when colour is enabled.
        /// </summary>
        [ShaderDescriptor(effectPath: basePS + "/Textured_Gradient1d.fx" , entryPoint: "PS" , shaderType: ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("USE_COLOR_ATTRIBUTE", ShaderBoolMacro.Mode.ZeroOne)]
        private PixelShaderResource[] ps_textured;

        public void Dispose() {
            SeldaVik.Core.Utilities.SafeDispose( ref this.vs );
            SeldaVik.Core.Utilities.SafeDispose( ref this.hs );
            SeldaVik.Core.Utilities.SafeDisposeAll( this.ds_screen );
            SeldaVik.Core.Utilities.SafeDispose( ref this.ps_constant );
            SeldaVik.Core.Utilities.SafeDispose( ref this.ps_attribute_constant_multiply );
            SeldaVik.Core.Utilities.SafeDisposeAll( this.ps_textured );
        }

        public PipelineState GetPipeline( LineSegmentRendererOptions rendererOptions , ShaderSelectionOptions options  )
        {
            // Without an extrude geometry shader, the domain shader variant with the clip-space
            // bit on is used. Example: no geometry shader and colour only gives 4+2 = 6. A
            // geometry shader with texturing only gives 1.
            int dsIndex = rendererOptions.ExtrudeGeometryShader == null ? 4 : 0;
            if ( options.EnableColor == true ) {
                dsIndex += 2;
            }
            if ( options.IsTextured == true ) {
                dsIndex += 1;
            }
            var dsResource = this.ds_screen[dsIndex] ;

            int psIndex;
            PixelShaderResource psResource;
            // Texturing decides the pixel shader family, and colour picks the variant within it.
            // So four combinations map onto four distinct pixel shaders.
            if ( options.IsTextured == true ) {
                psIndex = options.EnableColor ? 1 : 0;
                psResource = this.ps_textured[psIndex];
            }
            else {
                psResource = options.EnableColor ? ps_attribute_constant_multiply : ps_constant;
            }

            // The geometry shader comes straight from the renderer options and may be null.
            return new PipelineState( this.vs , this.hs , dsResource , rendererOptions.ExtrudeGeometryShader , psResource );
        }

        /// <summary>
        /// Unlike the Bézier set, there is no degree flag, because this class has only one
        /// domain-shader array.
        /// </summary>
        public struct ShaderSelectionOptions
        {
            public bool EnableColor;
            public bool IsTextured;
        }
    }
}
