/*
 * Holds three compute entry points from one effect file. ZKeyBuilder uses CS_Zero or CS_MaxUint to
 * fill the whole key buffer before CS_Build runs.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	[ShaderCollection("Build key from camera depth", SchaderCollectionStorage.PreferShared)]
	public class ZKeyBuildShaders : IDisposable
	{
		[ShaderDescriptor("/fx/algorithms//sort/BuildZKey.fx", "CS_Build", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource build;
		[ShaderDescriptor("/fx/algorithms//sort/BuildZKey.fx", "CS_Zero", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource zero;
		[ShaderDescriptor("/fx/algorithms//sort/BuildZKey.fx", "CS_MaxUint", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource maxuint;

		public ComputeShaderResource Build()
		{
			return build;
		}

		public ComputeShaderResource Zero()
		{
			return zero;
		}

		public ComputeShaderResource MaxUint()
		{
			return maxuint;
		}

		public void Dispose()
		{
			Utilities.SafeDispose(ref build);
			Utilities.SafeDispose(ref zero);
			Utilities.SafeDispose(ref maxuint);
		}
	}
}
