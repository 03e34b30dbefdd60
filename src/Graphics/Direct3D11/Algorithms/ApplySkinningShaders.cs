/*
 * Exposes one compute shader, described by the attribute on its field, through Apply, and disposes
 * that field through SafeDispose when the collection is disposed.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Algorithms 
{
	[ShaderCollection("Compute apply skinning", SchaderCollectionStorage.PreferShared)]
	[ComVisible(false)]
	public class ApplySkinningShaders : IDisposable
	{
		[ShaderDescriptor("/fx/algorithms//geometry/ApplySkinnedGeometry.fx", "CS", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource cs;

		public ComputeShaderResource Apply()
		{
			return cs;
		}

		public void Dispose()
		{
			Utilities.SafeDispose(ref cs);
		}
	}
}
