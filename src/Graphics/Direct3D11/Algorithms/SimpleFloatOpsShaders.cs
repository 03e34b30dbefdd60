/*
 * Loads the add, subtract and multiply entry points of the basic float operations effect as three
 * compute shaders, all without macros, and exposes each through a read-only property.
 * MultiplyFloatOperations takes its Multiply shader from here.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;


namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	[ShaderCollection("Compute basic float operations", SchaderCollectionStorage.PreferShared)]
	[ComVisible(false)]
	public class SimpleFloatOpsShaders : IDisposable
	{
		[ShaderDescriptor(Consts.BaseAlgorithmPath + "/buffers/processors/floatBasicOperations.fx", "CS_Add",
			ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource add;

		[ShaderDescriptor(Consts.BaseAlgorithmPath + "/buffers/processors/floatBasicOperations.fx", "CS_Subtract",
			ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource subtract;

		/// <summary>
		/// CS_Multiply is the only entry point MultiplyFloatOperations uses.
		/// </summary>
		[ShaderDescriptor(Consts.BaseAlgorithmPath + "/buffers/processors/floatBasicOperations.fx", "CS_Multiply",
			ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource multiply;


		public ComputeShaderResource Add { get { return add; } }

		public ComputeShaderResource Subtract { get { return subtract; } }

		public ComputeShaderResource Multiply { get { return multiply; } }



		/// <summary>
		/// Releases add, subtract and multiply, in that order.
		/// </summary>
		public void Dispose()
		{
			Utilities.SafeDispose(ref add);
			Utilities.SafeDispose(ref subtract);
			Utilities.SafeDispose(ref multiply);
		}
	}
}
