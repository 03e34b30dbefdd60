/*
 * Returns full-screen pipeline states for projecting a texture, with two pixel shader arrays built
 * from the same entry point. The second array adds ENABLE_NORMAL_NDL=1, and each array has one
 * variant per CLAMP_BORDER_COLOR value (0 or 1). The constructor obtains the full-screen triangle
 * shaders from the factory, and Dispose returns them.
 */
#pragma warning disable 1591

using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
	[ShaderCollection("Post : Project texture", SchaderCollectionStorage.PreferShared), ComVisible(false)]
	public sealed class ProjectTextureShaders :
		IDisposable
	{
		const string baseEffectPath = "/fx/scene/postprocessing/";
		Direct3D11GraphicsDevice graphicsDevice;

		FullScreenTriangleShaders triShaders;

		[ShaderDescriptor(baseEffectPath + "/ProjectTexture.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderBoolMacro("CLAMP_BORDER_COLOR", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
		PixelShaderResource[] ps_default;

		/// <summary>
		/// The entry point is the same as ps_default, and only the fixed ENABLE_NORMAL_NDL macro
		/// tells the two arrays apart.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "/ProjectTexture.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderBoolMacro("CLAMP_BORDER_COLOR", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderMacro("ENABLE_NORMAL_NDL", "1")]
		PixelShaderResource[] ps_ndl;

		public PipelineState GetPipelineState(bool enable_border)
		{
			// enable_border false picks slot 0 and true picks slot 1, matching the 0/1 values of
			// CLAMP_BORDER_COLOR.
			var index = enable_border ? 1 : 0;
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_default[index]);
		}

		public PipelineState GetPipelineState_Ndl(bool enable_border)
		{
			// This uses the same border-to-slot mapping as GetPipelineState, but indexes the NDL
			// array.
			var index = enable_border ? 1 : 0;
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_ndl[index]);
		}

		public ProjectTextureShaders(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
		}

		public void Dispose()
		{
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDisposeAll(this.ps_default);
			Utilities.SafeDisposeAll(this.ps_ndl);
		}
	}
}
