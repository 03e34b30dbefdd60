/*
 * Builds full-screen pipeline states that write linear depth, optionally with circle-of-confusion
 * values, using one of three pixel shaders from one effect file. The mode enum chooses the shader.
 * Each shader is paired with the full-screen triangle vertex shader obtained from the device's
 * factory in the constructor and released in Dispose.
 */
#pragma warning disable 1591

using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
	[ShaderCollection("Post : Depth to COC", SchaderCollectionStorage.PreferShared)]
	[ComVisible(false)]
	public sealed class LinearDepthCOCShaders : IDisposable
	{

		/// <summary>
		/// DepthCocPacked and DepthCocSOA select the two entry points that also output circle of
		/// confusion, while DepthOnly selects PS_Depth.
		/// </summary>
		public enum LinearDepthCOCMode
		{
			DepthOnly = 0,
			DepthCocPacked = 1,
			DepthCocSOA = 2
		}

		const string baseEffectPath = "/fx/scene/postprocessing/";
		Direct3D11GraphicsDevice graphicsDevice;

		FullScreenTriangleShaders triShaders;

		[ShaderDescriptor(baseEffectPath + "/LinearDepthAndCoc.fx", "PS_Depth", ShaderByteCodeType.PixelShader)]
		PixelShaderResource ps_depth;

		[ShaderDescriptor(baseEffectPath + "/LinearDepthAndCoc.fx", "PS_DepthAndCOC_Packed", ShaderByteCodeType.PixelShader)]
		PixelShaderResource ps_depth_coc_packed;

		[ShaderDescriptor(baseEffectPath + "/LinearDepthAndCoc.fx", "PS_DepthAndCOC_SOA", ShaderByteCodeType.PixelShader)]
		PixelShaderResource ps_depth_coc_soa;

		public PipelineState GetPipelineState(LinearDepthCOCMode mode)
		{
			if (mode == LinearDepthCOCMode.DepthCocPacked)
			{
				return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, this.ps_depth_coc_packed);
			}
			else if (mode == LinearDepthCOCMode.DepthCocSOA)
			{
				return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, this.ps_depth_coc_soa);
			}

			// DepthOnly, and any enum value not matched above, falls through to the depth-only
			// shader, so an unknown mode never throws here.
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, this.ps_depth);
		}

		public LinearDepthCOCShaders(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
		}

		public void Dispose()
		{
			// The triangle collection is released through the factory instead of disposed, because
			// the factory created it. The three pixel shaders are disposed by ref.
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);

			Utilities.SafeDispose(ref this.ps_depth);
			Utilities.SafeDispose(ref this.ps_depth_coc_packed);
			Utilities.SafeDispose(ref this.ps_depth_coc_soa);
		}


	}
}
