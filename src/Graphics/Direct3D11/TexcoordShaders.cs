/*
 * Builds PipelineState pairs from entry points in the UV drawing and slice-clipping effect files.
 * No code here assigns the shader fields: each carries a ShaderDescriptor attribute with a source
 * path, entry point and stage, so they must be filled from outside before any getter runs, or the
 * getters dereference null. Each getter also returns, through its out parameter, a binding context
 * owned by one of the vertex-shader wrappers, and Dispose releases all fourteen shader fields.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
	[ShaderCollection("Draw UV", SchaderCollectionStorage.PreferShared)]
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class TexcoordShaders : IDisposable
	{
		/// <summary>
		/// Descriptor paths append a segment that begins with a slash, so the vertex path becomes
		/// "/fx/base/VS//TransformCamera.fx".
		/// </summary>
		private const string baseVS = "/fx/base/VS/";
		private const string basePS = "/fx/base/PS/";
		
		/// <summary>
		/// Most getters return this wrapper's binding context while binding another wrapper's
		/// vertex shader, so changing this entry point changes the geometry binding those pipelines
		/// receive.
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
		
		/// <summary>
		/// Used only by the four UV and screen slice getters.
		/// </summary>
		[ShaderDescriptor(
			baseVS + "/UVObjectSpace.fx",
			"VS",
			ShaderByteCodeType.VertexShader)]
		private VertexShaderWithBindingContext transformPosition_UVObjectSpace;
		
		//Pixel Shaders
		
		[ShaderDescriptor(
			basePS + "/DrawUVPS.fx",
			"PS_UV",
			ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps_drawuv;
		
		[ShaderDescriptor(
			basePS + "/DrawUVPS.fx",
			"PS_UV_Alpha",
			ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps_drawuv_packedalpha;
		
		[ShaderDescriptor(
			basePS + "/DrawUVPS.fx",
			"PS_UV_ScreenSpace",
			ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps_drawuv_packedalpha_screen;
		
		/// <summary>
		/// The slice and full-clip pixel shaders come in X and Y, or object and screen, variants
		/// that differ only in entry point within one file.
		/// </summary>
		[ShaderDescriptor(
			basePS + "/DrawUV_SliceClip.fx",
			"PS_UV_SliceX",
			ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps_slicex;
		
		[ShaderDescriptor(
			basePS + "/DrawUV_SliceClip.fx",
			"PS_UV_SliceY",
			ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps_slicey;
		
		[ShaderDescriptor(
			basePS + "/DrawUV_SliceClip.fx",
			"PS_Screen_SliceX",
			ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps_screenslicex;
		
		[ShaderDescriptor(
			basePS + "/DrawUV_SliceClip.fx",
			"PS_Screen_SliceY",
			ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps_screenslicey;
		
		/// <summary>
		/// Solid-colour slice variants, paired with the TransformUV vertex shader rather than the
		/// object-space one.
		/// </summary>
		[ShaderDescriptor(
			basePS + "/SolidColor_SliceClip.fx",
			"PS_Color_SliceX",
			ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps_slicecolorx;
		
		[ShaderDescriptor(
			basePS + "/SolidColor_SliceClip.fx",
			"PS_Color_SliceY",
			ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps_slicecolory;
		
		[ShaderDescriptor(
			basePS + "/DrawUV_FullClip.fx",
			"PS_ObjectOutput",
			ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps_fullclipobject;
		
		[ShaderDescriptor(
			basePS + "/DrawUV_FullClip.fx",
			"PS_ScreenOutput",
			ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps_fullclipscreen;
		
		/// <summary>
		/// Releases all three vertex-shader wrappers, each of which disposes its shader and binding
		/// context, so binding contexts handed out by the getters end with this collection.
		/// </summary>
		public void Dispose()
		{
			Utilities.SafeDispose( ref transformPosition_TransformUV_VS);
			Utilities.SafeDispose( ref transformPosition_UVObjectSpace);
			Utilities.SafeDispose( ref transformPosition_UV_VS);
			
			Utilities.SafeDispose( ref ps_drawuv );
			Utilities.SafeDispose( ref ps_drawuv_packedalpha );
			Utilities.SafeDispose( ref ps_drawuv_packedalpha_screen );
			Utilities.SafeDispose( ref ps_slicex );
			Utilities.SafeDispose( ref ps_slicey );
			Utilities.SafeDispose( ref ps_screenslicex );
			Utilities.SafeDispose( ref ps_screenslicey );
			Utilities.SafeDispose( ref ps_slicecolorx);
			Utilities.SafeDispose( ref ps_slicecolory);
			Utilities.SafeDispose( ref ps_fullclipobject);
			Utilities.SafeDispose( ref ps_fullclipscreen);
		}
		
		/// <summary>
		/// The binding context comes from the VS_Position_Texture wrapper while the bound shader is
		/// VS_Position_Texture_TransformUV; the alpha, screen and full-clip getters pair them the
		/// same way and differ only in pixel shader.
		/// </summary>
		public PipelineState GetDrawUvPipelineState( out GeometryBindingContext bindingContext)
		{
			bindingContext = this.transformPosition_UV_VS.BindingContext;
			
			return PipelineState.VSPS( this.transformPosition_TransformUV_VS.VertexShader, this.ps_drawuv );
		}
		
		public PipelineState GetDrawUvAlphaPipelineState( out GeometryBindingContext bindingContext)
		{
			bindingContext = this.transformPosition_UV_VS.BindingContext;
			
			return PipelineState.VSPS( this.transformPosition_TransformUV_VS.VertexShader, this.ps_drawuv_packedalpha );
		}
		
		public PipelineState GetDrawUvAlpha_ScreenSpace_PipelineState( out GeometryBindingContext bindingContext)
		{
			bindingContext = this.transformPosition_UV_VS.BindingContext;
			
			return PipelineState.VSPS( this.transformPosition_TransformUV_VS.VertexShader, this.ps_drawuv_packedalpha_screen );
		}
		
		/// <summary>
		/// Vertex shader from UVObjectSpace.fx with the VS_Position_Texture binding context; the Y
		/// and screen variants below repeat this pairing.
		/// </summary>
		public PipelineState GetUVSliceX( out GeometryBindingContext bindingContext)
		{
			bindingContext = this.transformPosition_UV_VS.BindingContext;
			
			return PipelineState.VSPS( this.transformPosition_UVObjectSpace.VertexShader, this.ps_slicex );
		}
		
		public PipelineState GetUVSliceY( out GeometryBindingContext bindingContext )
		{
			bindingContext = this.transformPosition_UV_VS.BindingContext;
			
			return PipelineState.VSPS( this.transformPosition_UVObjectSpace.VertexShader, this.ps_slicey );
		}
		
		public PipelineState GetScreenSliceX( out GeometryBindingContext bindingContext )
		{
			bindingContext = this.transformPosition_UV_VS.BindingContext;
			
			return PipelineState.VSPS( this.transformPosition_UVObjectSpace.VertexShader, this.ps_screenslicex );
		}
		
		public PipelineState GetScreenSliceY( out GeometryBindingContext bindingContext)
		{
			bindingContext = this.transformPosition_UV_VS.BindingContext;
			
			return PipelineState.VSPS( this.transformPosition_UVObjectSpace.VertexShader, this.ps_screenslicey );
		}
		
		/// <summary>
		/// Unlike the other getters, the colour slice ones take binding context and shader from the
		/// same wrapper.
		/// </summary>
		public PipelineState GetColorSliceX( out GeometryBindingContext bindingContext )
		{
			bindingContext = this.transformPosition_TransformUV_VS.BindingContext;
			
			return PipelineState.VSPS( this.transformPosition_TransformUV_VS.VertexShader, this.ps_slicecolorx );
		}
		
		public PipelineState GetColorSliceY( out GeometryBindingContext bindingContext )
		{
			bindingContext = this.transformPosition_TransformUV_VS.BindingContext;
			
			return PipelineState.VSPS( this.transformPosition_TransformUV_VS.VertexShader, this.ps_slicecolory );
		}
		
		public PipelineState GetDrawUvFullClipObjectPipelineState( out GeometryBindingContext bindingContext)
		{
			bindingContext = this.transformPosition_UV_VS.BindingContext;
			
			return PipelineState.VSPS( this.transformPosition_TransformUV_VS.VertexShader, this.ps_fullclipobject );
		}
		
		public PipelineState GetDrawUvFullClipScreenObjectPipelineState( out GeometryBindingContext bindingContext)
		{
			bindingContext = this.transformPosition_UV_VS.BindingContext;
			
			return PipelineState.VSPS( this.transformPosition_TransformUV_VS.VertexShader, this.ps_fullclipscreen );
		}
	}
}
