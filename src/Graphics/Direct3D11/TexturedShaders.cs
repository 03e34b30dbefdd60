/*
 * Holds vertex, geometry and pixel shaders for textured drawing, declared through ShaderDescriptor
 * attributes and not assigned anywhere in this class, and combines them into PipelineState objects
 * whose binding context comes back through an out parameter. Only GetPipeline_Route_SliceIndex
 * adds a geometry stage.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
	[ShaderCollection("Textured Shaders", SchaderCollectionStorage.Default)]
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class TexturedShaders : IDisposable
	{
		private const string baseVS = "/fx/base/VS/";
		private const string basePS = "/fx/base/PS/";
		private const string baseGS = "/fx/base/GS/";
		
		/// <summary>
		/// Position-only shader, used solely by GetPipelineState_Load for both binding context and
		/// shader.
		/// </summary>
		[ShaderDescriptor(
			baseVS + "/TransformCamera.fx",
			"VS_Position",
			ShaderByteCodeType.VertexShader)]
		private VertexShaderWithBindingContext transformPositionVS;
		
		/// <summary>
		/// Its binding context is returned by three of the four getters, including two that bind
		/// the TransformUV shader instead.
		/// </summary>
		[ShaderDescriptor(
			baseVS + "/TransformCamera.fx",
			"VS_Position_Texture",
			ShaderByteCodeType.VertexShader)]
		private VertexShaderWithBindingContext transformPosition_UV_VS;
		
		[ShaderDescriptor(
			baseVS + "/TransformCamera.fx",
			"VS_Position_Texture_TransformUV",
			ShaderByteCodeType.VertexShader)]
		private VertexShaderWithBindingContext transformPosition_TransformUV_VS;
		
		//Geometry Shaders
		[ShaderDescriptor(
			baseGS + "/RouteToArray.fx",
			"GS",
			ShaderByteCodeType.GeometryShader)]
		[ShaderMacro("ENABLE_TEXCOORD", "1")]
		private GeometryShaderResource gs_routearray;
		
		//Pixel Shaders
		[ShaderDescriptor(
			basePS + "/Textured.fx",
			"PS_Constant_Multiply",
			ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps_textured_constant_multiply;
		
		/// <summary>
		/// Paired with the position-only vertex shader, unlike the sampling pixel shader, which
		/// always follows a texture-coordinate vertex shader.
		/// </summary>
		[ShaderDescriptor(
			basePS + "/TexturedPS_Load.fx",
			"PS",
			ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps_load_textured_constant_multiply;
		
		public void Dispose()
		{
			Utilities.SafeDispose( ref gs_routearray );
			Utilities.SafeDispose( ref transformPosition_UV_VS);
			Utilities.SafeDispose( ref transformPosition_TransformUV_VS);
			Utilities.SafeDispose( ref ps_textured_constant_multiply );
			Utilities.SafeDispose( ref ps_load_textured_constant_multiply );
		}
		
		/// <summary>
		/// Vertex output passes through the RouteToArray geometry shader, compiled with
		/// ENABLE_TEXCOORD set to 1, before the pixel shader; the binding context is the
		/// VS_Position_Texture one.
		/// </summary>
		public PipelineState GetPipeline_Route_SliceIndex( out GeometryBindingContext bindingContext)
		{
			bindingContext = this.transformPosition_UV_VS.BindingContext;
			
			return PipelineState.VS_GS_PS(this.transformPosition_TransformUV_VS.VertexShader, this.gs_routearray, this.ps_textured_constant_multiply );
		}
		
		/// <summary>
		/// Pairs the transform UV vertex shader with the sampling pixel shader used by
		/// GetPipelineState_Sample.
		/// </summary>
		public PipelineState GetPipelineState_Sample_Transform_UV( out GeometryBindingContext bindingContext)
		{
			bindingContext = this.transformPosition_UV_VS.BindingContext;
			
			return PipelineState.VSPS( this.transformPosition_TransformUV_VS.VertexShader, this.ps_textured_constant_multiply );
		}
		
		/// <summary>
		/// Binding context and shader both come from the VS_Position_Texture wrapper.
		/// </summary>
		public PipelineState GetPipelineState_Sample( out GeometryBindingContext bindingContext )
		{
			bindingContext = this.transformPosition_UV_VS.BindingContext;
			
			return PipelineState.VSPS( this.transformPosition_UV_VS.VertexShader, this.ps_textured_constant_multiply );
		}
		
		public PipelineState GetPipelineState_Load( out GeometryBindingContext bindingContext )
		{
			bindingContext = this.transformPositionVS.BindingContext;
			
			return PipelineState.VSPS( this.transformPositionVS.VertexShader, this.ps_load_textured_constant_multiply );
		}
	}
}
