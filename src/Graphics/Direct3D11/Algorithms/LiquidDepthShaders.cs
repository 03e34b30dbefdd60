/*
 * Pairs a full-screen triangle vertex shader with one of two pixel shader variants of the liquid
 * depth blur, declared with the ENABLE_COLOR macro off and on. The vertex shader is borrowed from
 * another shader collection and released back to the factory on Dispose, while the pixel shader
 * variants are disposed here.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Algorithms 
{
	[ShaderCollection("Depth blur liquid", SchaderCollectionStorage.PreferShared)]
	[ComVisible(false)]
	public class LiquidDepthShaders : System.IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;
		VertexShaderResource fulltri;
		
		[ShaderDescriptor("/fx/algorithms//fluids/LiquidDepthBlur.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
		PixelShaderResource[] ps;

		/// <summary>
		/// Index 0 is used without colour and index 1 with colour.
		/// </summary>
		public PipelineState GetPipeline(bool enableColor)
		{
			int index = enableColor ? 1 : 0;
			return PipelineState.VSPS(fulltri, ps[index]);
		}

		public LiquidDepthShaders(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
			fulltri = triShaders.VS_FullScreenTriangle_Position_UV;
		}

		public void Dispose()
		{
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDisposeAll(ps);
		}
	}
}
