/*
 * Holds the shaders for tessellated Bézier line segments and builds a pipeline for a given set of
 * options. The fields are not assigned in this class. Their attributes name the effect file and
 * entry point, and, for arrays, the on/off macros that define the variants. GetPipeline indexes
 * each array by the macros in declared order, with the first macro as the highest bit. It combines
 * the shared vertex and hull shaders, a domain shader picked by curve degree and flags, the
 * renderer's optional geometry shader and a matching pixel shader.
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
    public sealed class BezierSegmentShaders : IDisposable {
        const String baseVS = @"/fx/base/VS/";
        const String baseHS = @"/fx/base/HS/";
        const String baseDS = @"/fx/base/DS/";
        const String basePS = @"/fx/base/PS/";
        
        [ShaderDescriptor( effectPath: baseVS + "/VertexID.fx" , entryPoint: "VS" , shaderType: ShaderByteCodeType.VertexShader )]
        private VertexShaderResource vs;

        [ShaderDescriptor( effectPath: baseHS + "/LineTesselation.fx" , entryPoint: "HS" , shaderType: ShaderByteCodeType.HullShader )]
        private HullShaderResource hs;

        /// <summary>
        /// These are the quadratic domain-shader variants. GetPipeline reads the index
        /// 4·OUTPUT_CLIP_SPACE + 2·ENABLE_COLOR + OUTPUT_TEXCOORD.
        /// </summary>
        [ShaderDescriptor( effectPath: baseDS + "/BezierTesselation.fx" , entryPoint: "DS_Quadratic_VertexID" , shaderType: ShaderByteCodeType.DomainShader )]
        [ShaderBoolMacro( "OUTPUT_CLIP_SPACE" , ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("OUTPUT_TEXCOORD", ShaderBoolMacro.Mode.ZeroOne)]
        private DomainShaderResource[] ds_quadratic;

        /// <summary>
        /// Same layout as ds_quadratic but for the cubic entry point. GetPipeline picks between the
        /// two arrays with IsCubic.
        /// </summary>
        [ShaderDescriptor( effectPath: baseDS + "/BezierTesselation.fx" , entryPoint: "DS_Cubic_VertexID" , shaderType: ShaderByteCodeType.DomainShader )]
        [ShaderBoolMacro( "OUTPUT_CLIP_SPACE" , ShaderBoolMacro.Mode.ZeroOne )]
        [ShaderBoolMacro( "ENABLE_COLOR" , ShaderBoolMacro.Mode.ZeroOne )]
        [ShaderBoolMacro( "OUTPUT_TEXCOORD" , ShaderBoolMacro.Mode.ZeroOne )]
        private DomainShaderResource[] ds_cubic;
        

        [ShaderDescriptor( effectPath: basePS + "/SolidColor.fx" , entryPoint: "PS_Constant" , shaderType: ShaderByteCodeType.PixelShader )]
        private PixelShaderResource ps_constant;

        [ShaderDescriptor( effectPath: basePS + "/SolidColor.fx" , entryPoint: "PS_Vertex_Constant_Multiply" , shaderType: ShaderByteCodeType.PixelShader )]
        private PixelShaderResource ps_attribute_constant_multiply;

        /// <summary>
        /// Indexed by USE_COLOR_ATTRIBUTE. GetPipeline uses index 1 when colour is enabled and 0
        /// otherwise.
        /// </summary>
        [ShaderDescriptor(effectPath: basePS + "/Textured_Gradient1d.fx" , entryPoint: "PS" , shaderType: ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("USE_COLOR_ATTRIBUTE", ShaderBoolMacro.Mode.ZeroOne)]
        private PixelShaderResource[] ps_textured;

        /// <summary>
        /// Releases each shader field through the Utilities helpers: single resources by reference,
        /// arrays through SafeDisposeAll.
        /// </summary>
        public void Dispose() {
            SeldaVik.Core.Utilities.SafeDispose( ref this.vs );
            SeldaVik.Core.Utilities.SafeDispose( ref this.hs );
            SeldaVik.Core.Utilities.SafeDisposeAll( this.ds_quadratic );
            SeldaVik.Core.Utilities.SafeDisposeAll( this.ds_cubic );
            SeldaVik.Core.Utilities.SafeDispose( ref this.ps_constant );
            SeldaVik.Core.Utilities.SafeDispose( ref this.ps_attribute_constant_multiply );
            SeldaVik.Core.Utilities.SafeDisposeAll( this.ps_textured );
        }

        public PipelineState GetPipeline( LineSegmentRendererOptions rendererOptions , ShaderSelectionOptions options  )
        {
            var dsResources = options.IsCubic ? ds_cubic : ds_quadratic;
            // With no extrude geometry shader, this selects the variants whose OUTPUT_CLIP_SPACE
            // bit (weight 4) is on. With a geometry shader, it uses the variants with that bit
            // off. Example: cubic, colour and textured with no geometry shader gives 4+2+1 = 7, so
            // ds_cubic[7].
            int dsIndex = rendererOptions.ExtrudeGeometryShader == null ? 4 : 0;
            if ( options.EnableColor )
                dsIndex += 2;
            if ( options.IsTextured )
                dsIndex += 1;
            var dsResource = dsResources[dsIndex] ;

            int psIndex;
            PixelShaderResource psResource;
            // Textured segments use the gradient shader, with or without the colour attribute.
            // Untextured segments use a constant colour, multiplied by the vertex colour when
            // colour is enabled.
            if ( options.IsTextured == true ) {
                psIndex = options.EnableColor ? 1 : 0;
                psResource = this.ps_textured[psIndex];
            }
            else {
                psResource = options.EnableColor ? ps_attribute_constant_multiply : ps_constant;
            }

            // The geometry shader slot is passed through as given, so it is null when the renderer
            // has no extrude shader.
            return new PipelineState( this.vs , this.hs , dsResource , rendererOptions.ExtrudeGeometryShader , psResource );
        }

        /// <summary>
        /// Flags that pick the degree and variants. All three default to false, which gives a
        /// quadratic, untextured, constant-colour pipeline.
        /// </summary>
        public struct ShaderSelectionOptions
        {
            public bool EnableColor;
            public bool IsTextured;
            public bool IsCubic;
        }
    }
}
