/*
 * Holds the two compute shaders of marching cubes, both taken from one effect file, in a
 * collection whose storage prefers sharing.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	/// <summary>
	/// One pass emits the triangles of every cell, a second turns the triangle count into draw
	/// arguments.
	/// </summary>
	[ComVisible(false)]
	[ShaderCollection("Marching cubes", SchaderCollectionStorage.PreferShared)]
	public sealed class MarchingCubesShaders : IDisposable
	{
		/// <summary>
		/// Each ShaderDescriptor names the effect file and entry point of the shader held in the
		/// field below it.
		/// </summary>
		[ShaderDescriptor("/fx/algorithms//marchingcubes/MarchingCubes.fx", "CS_Generate", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource generate;

		[ShaderDescriptor("/fx/algorithms//marchingcubes/MarchingCubes.fx", "CS_BuildDrawArguments", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource buildDrawArguments;

		public ComputeShaderResource Generate
		{
			get { return generate; }
		}

		public ComputeShaderResource BuildDrawArguments
		{
			get { return buildDrawArguments; }
		}

		/// <summary>
		/// Disposes both compute shader resources.
		/// </summary>
		public void Dispose()
		{
			Utilities.SafeDispose(ref generate);
			Utilities.SafeDispose(ref buildDrawArguments);
		}
	}
}
