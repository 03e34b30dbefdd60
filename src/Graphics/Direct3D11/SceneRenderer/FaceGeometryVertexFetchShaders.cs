/*
 * Selects a vertex shader for face geometry from sixteen variants, built from four 0/1 macros:
 * FACE_MATERIAL, ENABLE_TEXCOORD, ENABLE_TANGENTS and ENABLE_OBJECT_ID. One method turns the
 * options into a four-bit array index. Dispose disposes the whole array.
 */
#pragma warning disable 1591

using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
	/// <summary>
	/// Special shaders for a special kind of geometry, optimized. 
	/// </summary>
	[ShaderCollection("Face geometry vertex fetch", SchaderCollectionStorage.PreferShared), ComVisible(false)]
	public class FaceGeometryVertexFetchShaders :
		IDisposable
	{
		protected Direct3D11GraphicsDevice graphicsDevice;


		[ShaderDescriptor("/fx/scene/vertexfetch/FaceGeometryFetch.fx", "VS", ShaderByteCodeType.VertexShader)]
		[ShaderBoolMacro("FACE_MATERIAL", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderBoolMacro("ENABLE_TEXCOORD", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderBoolMacro("ENABLE_TANGENTS", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderBoolMacro("ENABLE_OBJECT_ID", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
		protected VertexShaderResource[] vs;

		public VertexShaderResource GetVertexfetcher(GeometryRendererOptions rendererOptions)
		{
			// Bits from high to low follow the macro attribute order. Material id adds 8,
			// texturing adds 4, normal mapping (the tangents bit) adds 2 and object id adds 1. For
			// example, texturing plus object id gives 4 + 1 = 5, and all four give 15.
			int index = 0;
			if (rendererOptions.MaterialIdEnabled)
				index += 0x08;
			if (rendererOptions.TexturingEnabled)
				index += 0x04;
			if (rendererOptions.NormalMappingEnabled)
				index += 0x02;
			if (rendererOptions.ObjectIdEnabled)
				index += 0x01;

			return vs[index];
		}

		public void Dispose()
		{
			Utilities.SafeDisposeAll(this.vs);
		}
	}
}
