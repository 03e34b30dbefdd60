/*
 * Pairs the water step pixel shader with the full-screen triangle vertex shader, whose collection
 * is acquired in the constructor and released in Dispose.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	/// <summary>
	/// Water step pixel shader, in two variants chosen by the one-and-a-half step flag, paired with
	/// the full-screen triangle vertex shader.
	/// </summary>
	[ComVisible(false)]
	[ShaderCollection("Simple water simulation", SchaderCollectionStorage.PreferIsolated)]
	public sealed class SimpleWaterSimulationShaders : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private FullScreenTriangleShaders triShaders;

		/// <summary>
		/// The ONE_AND_HALF macro fills this array with two variants; Pipeline reads index 1 when
		/// oneAndHalf is true and index 0 otherwise.
		/// </summary>
		[ShaderDescriptor(@"/fx/algorithms/SimpleWaterSimulation.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderBoolMacro("ONE_AND_HALF", ShaderBoolMacro.Mode.ZeroOne)]
		private PixelShaderResource[] ps;

		public SimpleWaterSimulationShaders(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
		}

		/// <summary>
		/// Builds a fresh pipeline state on every call, so callers can keep the result or request
		/// it again.
		/// </summary>
		public PipelineState Pipeline(bool oneAndHalf)
		{
			return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.ps[oneAndHalf ? 1 : 0]);
		}

		public void Dispose()
		{
			this.graphicsDevice.ShaderCollectionFactory.Release(this.triShaders);
			this.ps.SafeDisposeAll();
		}
	}
}
