/*
 * Groups the ocean simulation shaders: a compute shader that updates the spectrum, plus two pixel
 * shaders for displacement and gradient folding, each paired with the full-screen triangle vertex
 * shader. That vertex shader comes from a collection the constructor acquires and Dispose
 * releases, so every instance has to be disposed for the two calls to pair up.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	/// <summary>
	/// Spectrum update in compute, then the displacement and gradient passes as full-screen
	/// pixel shaders.
	/// </summary>
	[ComVisible(false)]
	[ShaderCollection("Ocean simulation", SchaderCollectionStorage.PreferShared)]
	public sealed class OceanSimulationShaders : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private FullScreenTriangleShaders triShaders;

		[ShaderDescriptor("/fx/algorithms//ocean/ocean_simulator_cs.fx", "UpdateSpectrumCS", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource updateSpectrum;

		[ShaderDescriptor("/fx/algorithms//ocean/ocean_simulator_ps.fx", "UpdateDisplacementPS", ShaderByteCodeType.PixelShader)]
		private PixelShaderResource updateDisplacement;

		[ShaderDescriptor("/fx/algorithms//ocean/ocean_simulator_ps.fx", "GenGradientFoldingPS", ShaderByteCodeType.PixelShader)]
		private PixelShaderResource genGradientFolding;

		public OceanSimulationShaders(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
		}

		public ComputeShaderResource UpdateSpectrum
		{
			get { return updateSpectrum; }
		}

		/// <summary>
		/// Builds a new pipeline state on each call from the shared vertex shader and the
		/// displacement pixel shader.
		/// </summary>
		public PipelineState UpdateDisplacement()
		{
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, updateDisplacement);
		}

		public PipelineState GenerateGradientFolding()
		{
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, genGradientFolding);
		}

		public void Dispose()
		{
			// Hands the full-screen triangle collection back to the factory it came from rather
			// than disposing it directly.
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDispose(ref updateSpectrum);
			Utilities.SafeDispose(ref updateDisplacement);
			Utilities.SafeDispose(ref genGradientFolding);
		}
	}
}
