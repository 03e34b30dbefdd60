/*
 * Chooses the vertex shader, and its matching geometry binding context, for simple geometry. There
 * are four entry points in one effect file, and each is compiled with and without
 * ENABLE_OBJECT_ID, giving two-element arrays. GetBindingContext and GetVertexfetcher share the
 * same selection order, so a caller gets a matching pair for the same options. Dispose disposes
 * all four arrays.
 */
#pragma warning disable 1591

using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
	/// <summary>
	/// Shaders for simple geometry vertex fetch
	/// </summary>
	[ShaderCollection("Geometry vertex fetch", SchaderCollectionStorage.PreferShared), ComVisible(false)]
	public class GeometryVertexFetchShaders :
		IGeometryVertexFetcher,
		IDisposable
	{
		[ShaderDescriptor("/fx/scene/vertexfetch/SingleGeometryFetch.fx", "VS", ShaderByteCodeType.VertexShader)]
		[ShaderBoolMacro("ENABLE_OBJECT_ID", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
		protected VertexShaderWithBindingContext[] vs_posNorm;

		[ShaderDescriptor("/fx/scene/vertexfetch/SingleGeometryFetch.fx", "VS_Textured", ShaderByteCodeType.VertexShader)]
		[ShaderBoolMacro("ENABLE_OBJECT_ID", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
		protected VertexShaderWithBindingContext[] vs_posNormUv;

		[ShaderDescriptor("/fx/scene/vertexfetch/SingleGeometryFetch.fx", "VS_TexturedTangent", ShaderByteCodeType.VertexShader)]
		[ShaderBoolMacro("ENABLE_OBJECT_ID", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
		protected VertexShaderWithBindingContext[] vs_posNormUvTangent;

		[ShaderDescriptor("/fx/scene/vertexfetch/SingleGeometryFetch.fx", "VS_TexturedTangent_Tesselation", ShaderByteCodeType.VertexShader)]
		[ShaderBoolMacro("ENABLE_OBJECT_ID", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
		protected VertexShaderWithBindingContext[] vs_posNormUvTangentTessel;

		/// <summary>
		/// Gets the binding context
		/// </summary>
		public GeometryBindingContext GetBindingContext(GeometryRendererOptions rendererOptions)
		{
			// ObjectIdEnabled only chooses the slot within whichever array is picked below: 0
			// without object id, 1 with it.
			var index = rendererOptions.ObjectIdEnabled ? 1 : 0;

			// Tessellation wins over every other flag. When it is on, the tangent-and-tessellation
			// variant is used even if texturing or normal mapping is off.
			if (rendererOptions.TesselationEnabled)
			{
				return vs_posNormUvTangentTessel[index].BindingContext;
			}
			else if (rendererOptions.TexturingEnabled && rendererOptions.NormalMappingEnabled)
			{
				return vs_posNormUvTangent[index].BindingContext;
			}
			else if (rendererOptions.TexturingEnabled)
			{
				return vs_posNormUv[index].BindingContext;
			}
			return vs_posNorm[index].BindingContext;
		}

		public VertexShaderResource GetVertexfetcher(GeometryRendererOptions rendererOptions)
		{
			// This mirrors GetBindingContext branch for branch. If you change the precedence here,
			// change it there too, or the binding context will not match the shader.
			var index = rendererOptions.ObjectIdEnabled ? 1 : 0;

			if (rendererOptions.TesselationEnabled)
			{
				return vs_posNormUvTangentTessel[index].VertexShader;
			}
			else if (rendererOptions.TexturingEnabled && rendererOptions.NormalMappingEnabled)
			{
				return vs_posNormUvTangent[index].VertexShader;
			}
			else if (rendererOptions.TexturingEnabled)
			{
				return vs_posNormUv[index].VertexShader;
			}
			return vs_posNorm[index].VertexShader;
		}

		public void Dispose()
		{
			// All four arrays are disposed, whichever variants were actually requested.
			Utilities.SafeDisposeAll(this.vs_posNorm);
			Utilities.SafeDisposeAll(this.vs_posNormUv);
			Utilities.SafeDisposeAll(this.vs_posNormUvTangent);
			Utilities.SafeDisposeAll(this.vs_posNormUvTangentTessel);
		}
	}
}
