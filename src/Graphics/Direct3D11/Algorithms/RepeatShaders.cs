/*
 * Compiles the CS entry point of the repeat effect four times: once with no DATATYPE macro and
 * once each with float2, float3 and float4. It exposes them as CS1D to CS4D for buffers of the
 * matching element width, and Dispose releases all four.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;


namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	[ShaderCollection("Repeat", SchaderCollectionStorage.PreferShared)]
	[ComVisible(false)]
	public class RepeatShaders : IDisposable
	{
		[ShaderDescriptor(Consts.BaseAlgorithmPath + "/buffers/processors/Repeat.fx", "CS", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource csfloat;
			
		[ShaderDescriptor(Consts.BaseAlgorithmPath + "/buffers/processors/Repeat.fx", "CS", ShaderByteCodeType.ComputeShader)]
		[ShaderMacro("DATATYPE", "float2")]
		private ComputeShaderResource csfloat2;
		
		/// <summary>
		/// Unlike the curve collections, this one also has a three-component variant.
		/// </summary>
		[ShaderDescriptor(Consts.BaseAlgorithmPath + "/buffers/processors/Repeat.fx", "CS", ShaderByteCodeType.ComputeShader)]
		[ShaderMacro("DATATYPE", "float3")]
		private ComputeShaderResource csfloat3;

		[ShaderDescriptor(Consts.BaseAlgorithmPath + "/buffers/processors/Repeat.fx", "CS", ShaderByteCodeType.ComputeShader)]
		[ShaderMacro("DATATYPE", "float4")]
		private ComputeShaderResource csfloat4;



		public ComputeShaderResource CS1D { get { return csfloat; } }

		public ComputeShaderResource CS2D { get { return csfloat2; } }

		public ComputeShaderResource CS3D { get { return csfloat3; } }

		public ComputeShaderResource CS4D { get { return csfloat4; } }



		/// <summary>
		/// Each field goes through SafeDispose by ref, in declaration order.
		/// </summary>
		public void Dispose()
		{
			Utilities.SafeDispose(ref csfloat);

			Utilities.SafeDispose(ref csfloat2);

			Utilities.SafeDispose(ref csfloat3);
			
			Utilities.SafeDispose(ref csfloat4);
		}
	}
}
