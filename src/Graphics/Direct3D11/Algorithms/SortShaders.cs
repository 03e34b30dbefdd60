/*
 * Groups the compute shaders used by the key-value sort, all tagged for shared storage. Two
 * variants of the same CS_Sort entry point exist, one built with the OPERATOR macro set to ">=",
 * and Sort(bool) picks between them. The transpose and index-extraction shaders each exist as a
 * single instance.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	[ShaderCollection("Bitonic sort", SchaderCollectionStorage.PreferShared)]
	public class SortShaders : IDisposable
	{
		[ShaderDescriptor("/fx/algorithms//sort/bitonic/SortKVP.fx", "CS_Sort", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource sortShaderLower;
		[ShaderDescriptor("/fx/algorithms//sort/bitonic/SortKVP.fx", "CS_Sort", ShaderByteCodeType.ComputeShader)]
		[ShaderMacro("OPERATOR", ">=")]
		ComputeShaderResource sortShaderGreater;
		[ShaderDescriptor("/fx/algorithms//sort/bitonic/SortKVP.fx", "CS_Transpose", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource transposeShader;
		[ShaderDescriptor("/fx/algorithms//sort/ExtractIndices.fx", "CS", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource extractIndicesShader;

		public ComputeShaderResource Sort(bool lower)
		{
			// true gives the variant without the macro; false gives the one built with ">=".
			return lower ? sortShaderLower : sortShaderGreater;
		}

		public ComputeShaderResource Transpose()
		{
			return transposeShader;
		}

		public ComputeShaderResource ExtractIndices()
		{
			return extractIndicesShader;
		}

		public void Dispose()
		{
			Utilities.SafeDispose(ref sortShaderLower);
			Utilities.SafeDispose(ref sortShaderGreater);
			Utilities.SafeDispose(ref transposeShader);
			Utilities.SafeDispose(ref extractIndicesShader);
		}
	}
}
