/*
 * Holds a camera-transform vertex shader and two SolidColor.fx pixel shaders. GetPipelineState
 * always pairs the vertex shader with the constant-color pixel shader and returns the vertex
 * shader's binding context. The vertex-color variant is reachable only through its property, so a
 * caller using it must supply its own vertex stage. Dispose disposes all three shaders.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{
    [ShaderCollection("Default Shaders", SchaderCollectionStorage.Default)]
    [ComVisible(false)]
    public sealed class SolidColorShaders : IDisposable
    {
        private const string baseVS = "/fx/base/VS/";
        private const string basePS = "/fx/base/PS/";


        /// <summary>
        /// This shader's binding context is the one GetPipelineState hands out, so geometry drawn
        /// with that pipeline must match this shader's input.
        /// </summary>
        [ShaderDescriptor(baseVS + "/TransformCamera.fx", "VS_Position", ShaderByteCodeType.VertexShader)]
        VertexShaderWithBindingContext transformPositionVS;

        [ShaderDescriptor(basePS + "/SolidColor.fx", "PS_Constant", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_solid_color;

        [ShaderDescriptor(basePS + "/SolidColor.fx", "PS_Vertex_Constant_Multiply", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_solid_color_vertex;

        /// <summary>
        /// No blending, suit for Stencil together with ms sample operations
        /// </summary>
        public PixelShaderResource PS_Solid_Color {get{ return ps_solid_color;}}

        /// <summary>
        /// blend state should probably be: one,one,add
        /// Vertex Color-Constant, without blend states classic pixel shader opaque
        /// </summary>
        public PixelShaderResource PS_Solid_Color_Vertex { get { return ps_solid_color_vertex; } }

        public PipelineState GetPipelineState(out GeometryBindingContext bindingContext)
        {
            bindingContext = transformPositionVS.BindingContext;
            return PipelineState.VSPS(transformPositionVS.VertexShader, ps_solid_color);
        }
        public void Dispose()
        {
            Utilities.SafeDispose(ref transformPositionVS);
            Utilities.SafeDispose(ref ps_solid_color);
            Utilities.SafeDispose(ref ps_solid_color_vertex);
        }
    }
}
