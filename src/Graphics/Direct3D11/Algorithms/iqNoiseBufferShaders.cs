/*
 * Holds two compute shaders, each from entry point CS: one from the 2D noise effect and one from
 * the 3D noise effect. iqNoiseProcessor2d and iqNoiseProcessor3d each take one, and Dispose
 * releases both.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;


namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	[ShaderCollection("Iq noise buffers", SchaderCollectionStorage.PreferShared)]
	[ComVisible(false)]
	public class iqNoiseBufferShaders : IDisposable
	{
		[ShaderDescriptor(Consts.BaseAlgorithmPath + "/buffers/processors/iqNoise2d.fx", "CS", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource cs2d;

		/// <summary>
		/// A separate effect file, not a DATATYPE variant of the 2D one.
		/// </summary>
		[ShaderDescriptor(Consts.BaseAlgorithmPath + "/buffers/processors/iqNoise3d.fx", "CS", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource cs3d;



		public ComputeShaderResource CS2D { get { return cs2d; } }

		public ComputeShaderResource CS3D { get { return cs3d; } }



		public void Dispose()
		{
			Utilities.SafeDispose(ref cs2d);
			Utilities.SafeDispose(ref cs3d);
		}
	}
}
