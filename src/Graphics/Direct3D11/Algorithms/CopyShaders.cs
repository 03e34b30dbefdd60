/*
 * Loads four compute entry points, CS_1 through CS_4, from the byte-address copy effect and hands
 * each out through a matching method, Copy1 to Copy4. GpuCopy receives this collection in its
 * constructor, and Dispose releases all four shaders.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;


namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	[ShaderCollection("Compute buffers copy operations", SchaderCollectionStorage.PreferShared)]
	[ComVisible(false)]
	public class CopyShaders : IDisposable
	{
		[ShaderDescriptor(Consts.BaseAlgorithmPath + "/copy/CopyByteAddress.fx", "CS_1",
			ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource cs1;

		[ShaderDescriptor(Consts.BaseAlgorithmPath + "/copy/CopyByteAddress.fx", "CS_2",
			ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource cs2;

		[ShaderDescriptor(Consts.BaseAlgorithmPath + "/copy/CopyByteAddress.fx", "CS_3",
			ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource cs3;

		[ShaderDescriptor(Consts.BaseAlgorithmPath + "/copy/CopyByteAddress.fx", "CS_4",
			ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource cs4;



		/// <summary>
		/// Copy1 to Copy4 only return the matching field, and CopyN maps to entry point CS_N.
		/// </summary>
		public ComputeShaderResource Copy1()
		{
			return cs1;
		}
		
		public ComputeShaderResource Copy2()
		{
			return cs2;
		}

		public ComputeShaderResource Copy3()
		{
			return cs3;
		}
		
		public ComputeShaderResource Copy4()
		{
			return cs4;
		}


		/// <summary>
		/// Releases the four shaders in the order they are declared.
		/// </summary>
		public void Dispose()
		{
			Utilities.SafeDispose(ref cs1);
			Utilities.SafeDispose(ref cs2);
			Utilities.SafeDispose(ref cs3);
			Utilities.SafeDispose(ref cs4);
		}
	}
}
