/*
 * Picks one of two vertex shaders that fetch geometry through a shader resource buffer, choosing
 * by whether texturing is on, and disposes both. The two fields carry ShaderDescriptor attributes
 * naming the effect file and entry point, and nothing in this class assigns them.
 */
#pragma warning disable 1591

using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
	/// <summary>
	/// Provides shaders to fetch buffer vertices via
	/// shader resource buffer
	/// </summary>
	[ShaderCollection("Structured buffer vertex fetch", SchaderCollectionStorage.PreferShared), ComVisible(false)]
	public class BufferVertexFetchShaders :
		IDisposable
	{
		protected Direct3D11GraphicsDevice graphicsDevice;


		[ShaderDescriptor("/fx/scene/vertexfetch/BufferGeometryFetch.fx", "VS", ShaderByteCodeType.VertexShader)]
		protected VertexShaderWithBindingContext vs_posNorm;
		[ShaderDescriptor("/fx/scene/vertexfetch/BufferGeometryFetch.fx", "VS_Textured", ShaderByteCodeType.VertexShader)]
		protected VertexShaderWithBindingContext vs_posNormUv;


		public VertexShaderResource GetVertexfetcher(GeometryRendererOptions rendererOptions)
		{
			// TexturingEnabled alone decides the result, and every other renderer option is
			// ignored here. The "VS_Textured" entry point serves textured geometry and "VS" serves
			// the rest.
			if (rendererOptions.TexturingEnabled)
			{
				return vs_posNormUv.VertexShader;
			}
			else
			{
				return vs_posNorm.VertexShader;
			}
		}

		public void Dispose()
		{
			// Both fields are passed by ref, so the disposal helper can act on each slot in turn,
			// one after the other.
			Utilities.SafeDispose(ref this.vs_posNorm);
			Utilities.SafeDispose(ref this.vs_posNormUv);
		}

	}
}
