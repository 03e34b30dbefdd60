/*
 * Provides two full-screen pipeline states: tone mapping from tonemap.fx and luminance map
 * generation from LuminanceMap.fx. Both pair their pixel shader with the full-screen triangle
 * vertex shader obtained from the device's factory in the constructor. Dispose releases that
 * shared collection back to the factory and disposes the two pixel shaders.
 */
#pragma warning disable 1591

using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
	[ShaderCollection("Post : Tonemap", SchaderCollectionStorage.PreferShared), ComVisible(false)]
	public sealed class TonemapShaders :
		IDisposable
	{
		const string baseEffectPath = "/fx/scene/postprocessing/";
		Direct3D11GraphicsDevice graphicsDevice;

		FullScreenTriangleShaders triShaders;

		[ShaderDescriptor(baseEffectPath + "/tonemap.fx", "PS", ShaderByteCodeType.PixelShader)]
		PixelShaderResource ps;

		[ShaderDescriptor(baseEffectPath + "/LuminanceMap.fx", "PS", ShaderByteCodeType.PixelShader)]
		PixelShaderResource ps_luminance;

		public PipelineState GetPipelineState()
		{
			// This pairs the shared triangle vertex shader with the tone mapping pixel shader.
			// triShaders is set only by the constructor.
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps);
		}
		public PipelineState GetPipelineState_Luminance_Map()
		{
			// The same triangle vertex shader is reused here, and only the pixel shader differs
			// from GetPipelineState.
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_luminance);
		}

		public TonemapShaders(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
		}

		public void Dispose()
		{
			// The triangle collection is released, not disposed, because the factory handed it
			// out. The two pixel shaders owned by this class are disposed afterwards.
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDispose(ref this.ps);
			Utilities.SafeDispose(ref this.ps_luminance);
		}
	}
}
