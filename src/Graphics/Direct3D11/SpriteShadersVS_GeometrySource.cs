/*
 * Returns a vertex shader, together with its input binding context, for sprites fed from geometry
 * vertices. All variants sit in one array indexed by four flags, and Dispose releases them.
 */
using System;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// Get sprite shaders that fetch from geometry vertices
	/// </summary>
	[ShaderCollection("Sprites geometry fetch", SchaderCollectionStorage.PreferIsolated)]
	public sealed class SpriteShadersVS_GeometrySource
	: IDisposable
	{
		const string baseVS = "/fx/base/VS/";
		
		[ShaderDescriptor(baseVS + "/Sprites3d_GeometrySource.fx", "VS", ShaderByteCodeType.VertexShader),
		 ShaderBoolMacro("ENABLE_VERTEX_COLOR"), ShaderBoolMacro("ENABLE_TEXTURE_COLOR"), ShaderBoolMacro("ENABLE_TEXTURE_CUBE"), ShaderBoolMacro("ENABLE_VERTEX_NORMAL") ]
		VertexShaderWithBindingContext[] vs = null;

		/// <summary>
		/// Obtain shader
		/// </summary>
		public VertexShaderWithBindingContext GetVertexShader(bool vertexColor, bool vertexNormal, bool textureColor, bool textureCubeColor)
		{
			// The parameter order differs from the bit weights: vertexNormal, the second
			// parameter, has weight 1, matching the last bool macro. For example, vertex color
			// with normals gives 8+1=9.
			int index = 0;
			if (vertexColor) index += 8;
			if (textureColor) index += 4;
			if (textureCubeColor) index += 2;
			if (vertexNormal) index += 1;

			return vs[index];
		}

		#region IDisposable Members

		public void Dispose()
		{
			Utilities.SafeDisposeAll(vs);
		}

		#endregion
	}
}
