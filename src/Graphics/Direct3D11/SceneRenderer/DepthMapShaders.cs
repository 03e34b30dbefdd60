/*
 * Supplies pixel shaders and full-screen pipelines for the PBR depth-map material pass. Four
 * variant arrays come from one effect entry point, split by shading workflow (0 for specular, 1
 * for metallic) and render path (2 for the G-buffer arrays, 1 for the forward ones). Each array
 * holds one variant per combination of the diffuse map and inverted normal bools. ps_depth uses a
 * separate entry point and has no variants. GetPixelShader and GetPipeline choose the array and
 * the index the same way, and GetPipeline adds the full-screen triangle vertex shader from a
 * collection that is obtained in the constructor and released in Dispose.
 */
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;
using Resource = SharpDX.Direct3D11.Resource;
using RectangleF = SharpDX.RectangleF;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
	using System;
	using System.Runtime.InteropServices;
	using Core;
	using Core.Graphics;
	using Core.Graphics.Lights;

	/// <summary>
	/// Requested as an isolated collection, unlike the other collections here, which are requested
	/// as shared.
	/// </summary>
	[ShaderCollection( "Pbr depth map", SchaderCollectionStorage.PreferIsolated )]
	[ComVisible(false)]
	public class DepthMapShaders : IDisposable
{
		/// <summary>
		/// Used only to reach the shader collection factory, both to create the triangle collection
		/// and to release it.
		/// </summary>
		readonly Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;


		/// <summary>
		/// Two bool macros give 2×2 = 4 entries per array, and the field's macro order fixes which
		/// bit of the selector index each one sets.
		/// </summary>
		[ShaderDescriptor("/fx/scene/materials/DepthMap_Pbr_PS.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderMacro("SHADING_WORKFLOW", "0")]
		[ShaderMacro("RENDER_PATH", "2")]
		[ShaderBoolMacro("ENABLE_DIFFUSE_MAP", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderBoolMacro("INVERT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
		protected PixelShaderResource[] ps_specular_deffered;

		[ShaderDescriptor("/fx/scene/materials/DepthMap_Pbr_PS.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderMacro("SHADING_WORKFLOW", "1")]
		[ShaderMacro("RENDER_PATH", "2")]
		[ShaderBoolMacro("ENABLE_DIFFUSE_MAP", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderBoolMacro("INVERT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
		protected PixelShaderResource[] ps_metallic_deffered;


		[ShaderDescriptor("/fx/scene/materials/DepthMap_Pbr_PS.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderMacro("SHADING_WORKFLOW", "0")]
		[ShaderMacro("RENDER_PATH", "1")]
		[ShaderBoolMacro("ENABLE_DIFFUSE_MAP", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderBoolMacro("INVERT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
		protected PixelShaderResource[] ps_specular_forward;

		[ShaderDescriptor("/fx/scene/materials/DepthMap_Pbr_PS.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderMacro("SHADING_WORKFLOW", "1")]
		[ShaderMacro("RENDER_PATH", "1")]
		[ShaderBoolMacro("ENABLE_DIFFUSE_MAP", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderBoolMacro("INVERT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
		protected PixelShaderResource[] ps_metallic_forward;


		/// <summary>
		/// The PS_Depth entry point gets no macros, so it is a single resource rather than an
		/// array.
		/// </summary>
		[ShaderDescriptor( "/fx/scene/materials/DepthMap_Pbr_PS.fx", "PS_Depth", ShaderByteCodeType.PixelShader )]
		protected PixelShaderResource ps_depth;

		
		public DepthMapShaders(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}

		public PixelShaderResource GetDepthPixelShader()
		{
			return ps_depth;
		}

		public PixelShaderResource GetPixelShader(ShadingModel shadingModel, bool is_gbuffer, bool flip_normals, bool diffuse_map)
		{
			// Any shading model other than PbrMetallic falls back to the specular variants.
			PixelShaderResource[] shaders = null;
			if ( shadingModel == ShadingModel.PbrMetallic )
			{
				if ( is_gbuffer ) {
					shaders = ps_metallic_deffered;
				}
				else {
					shaders = ps_metallic_forward;
				}
			}
			else
			{
				if ( is_gbuffer ) {
					shaders = ps_specular_deffered;
				}
				else {
					shaders = ps_specular_forward;
				}
			}

			// The bool macros give a two-bit index with diffuse map as the high bit and inverted
			// normal as the low bit; diffuse on and flip off gives 2.
			int shaderIndex = 0;
			if ( diffuse_map ) shaderIndex += 2;
			if ( flip_normals ) shaderIndex += 1;

			// The index is always between 0 and 3, within the four entries of every array.
			return shaders[ shaderIndex ];
		}

		public PipelineState GetPipeline(ShadingModel shadingModel, bool is_gbuffer, bool flip_normals, bool diffuse_map)
		{
			// The pipeline pairs the full-screen triangle with the material variant, and the
			// variant chosen matches GetPixelShader.
			VertexShaderResource vs_fullscreen = triShaders.VS_FullScreenTriangle_Position_UV;

			PixelShaderResource[] shaders = null;
			if (shadingModel == ShadingModel.PbrMetallic)
			{
				if (is_gbuffer) {
					shaders = ps_metallic_deffered;
				}
				else {
					shaders = ps_metallic_forward;
				}
			}
			else
			{
				if (is_gbuffer) {
					shaders = ps_specular_deffered;
				}
				else {
					shaders = ps_specular_forward;
				}
			}

			// These weights must match GetPixelShader so that both return the same variant; for
			// example, flip normals on and diffuse map off gives 1 in both.
			int shaderIndex = 0;
			if (diffuse_map) shaderIndex += 2;
			if (flip_normals) shaderIndex += 1;

			return PipelineState.VSPS(vs_fullscreen, shaders[shaderIndex]);
		}



		/// <summary>
		/// ps_depth is not released here, while the four variant arrays are.
		/// </summary>
		public void Dispose()
		{
			// This Release matches the CreateShaderCollection call in the constructor.
			graphicsDevice.ShaderCollectionFactory.Release( triShaders );

			ps_metallic_deffered.SafeDisposeAll();
			ps_metallic_forward.SafeDisposeAll();

			ps_specular_deffered.SafeDisposeAll();
			ps_specular_forward.SafeDisposeAll();
		}
	}
}
