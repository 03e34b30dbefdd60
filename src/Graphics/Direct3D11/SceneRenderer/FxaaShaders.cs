#pragma warning disable 1591

using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
	/// <summary>
	/// Supplies a full-screen FXAA pass as a pipeline state. It pairs a shared full-screen triangle
	/// vertex shader with one of five pixel shaders compiled per FXAA_PRESET value. The constructor
	/// obtains the triangle shader collection from the device's factory. Dispose hands that
	/// collection back to the factory and disposes the pixel shaders.
	/// </summary>
	[ShaderCollection("Post : Fxaa", SchaderCollectionStorage.PreferShared), ComVisible(false)]
	public sealed class FxaaShaders :
		IDisposable
	{
		public enum FxaaQuality
		{
			Lowest = 0,
			Low = 1,
			Medium = 2,
			High = 3,
			Highest = 4
		}
		const string baseEffectPath = "/fx/scene/postprocessing/";
		Direct3D11GraphicsDevice graphicsDevice;

		FullScreenTriangleShaders triShaders;

		[ShaderDescriptor(baseEffectPath + "/fxaa.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderEnumMacroRange("FXAA_PRESET", typeof(FxaaQuality))]
		PixelShaderResource[] pixelShaders;


		public PipelineState GetPipelineState(FxaaQuality quality)
		{
			// The enum value is used directly as the array index, so Lowest maps to 0 and Highest
			// to 4. A value outside 0 to 4 throws IndexOutOfRangeException.
			var ps = pixelShaders[(int)quality];
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps);
		}

		public FxaaShaders(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			// The triangle shaders come from the factory rather than from new, so Dispose must
			// return them with Release instead of disposing them.
			triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
		}

		public void Dispose()
		{
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDisposeAll(this.pixelShaders);
		}
	}
}
