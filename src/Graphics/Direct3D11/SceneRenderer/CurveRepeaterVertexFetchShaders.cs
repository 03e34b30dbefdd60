/*
 * Maps renderer options to one of four vertex shader variants for curve repeater geometry, built
 * from two 0/1 macros, ENABLE_TEXCOORD and ENABLE_OBJECT_ID. GetBindingContext and
 * GetVertexfetcher compute the same index, so a caller that asks both with the same options gets a
 * binding context and shader from one array entry. Dispose disposes every entry.
 */
#pragma warning disable 1591

using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
	/// <summary>
	/// Shaders for curve repeater geometry vertex fetch
	/// </summary>
	[ShaderCollection("Curve repeater geometry fetch", SchaderCollectionStorage.PreferShared), ComVisible(false)]
	public class CurveRepeaterVertexFetchShaders :
		IGeometryVertexFetcher,
		IDisposable
	{
		protected Direct3D11GraphicsDevice graphicsDevice;

		[ShaderDescriptor("/fx/scene/vertexfetch/CurveRepeaterGeometryFetch.fx", "VS", ShaderByteCodeType.VertexShader)]
		[ShaderBoolMacro("ENABLE_TEXCOORD", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderBoolMacro("ENABLE_OBJECT_ID", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
		protected VertexShaderWithBindingContext[] vs;


		/// <summary>
		/// Gets the binding context
		/// </summary>
		public GeometryBindingContext GetBindingContext(GeometryRendererOptions rendererOptions)
		{
			// The index is a two-bit number: texturing adds 2 and object id adds 1. For example,
			// texturing on and object id off gives 2, and both on gives 3, so the array needs four
			// entries in that order.
			int index = 0;
			if (rendererOptions.TexturingEnabled)
				index += 0x02;
			if (rendererOptions.ObjectIdEnabled)
				index += 0x01;
			return this.vs[index].BindingContext;
		}

		public VertexShaderResource GetVertexfetcher(GeometryRendererOptions rendererOptions)
		{
			// This must stay identical to the index in GetBindingContext, or the binding context
			// would not match the shader a caller binds.
			int index = 0;
			if (rendererOptions.TexturingEnabled)
				index += 0x02;
			if (rendererOptions.ObjectIdEnabled)
				index += 0x01;
			return this.vs[index].VertexShader;
		}

		public void Dispose()
		{
			Utilities.SafeDisposeAll(this.vs);
		}
	}
}
