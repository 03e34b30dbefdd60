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
	/// Get sprite shaders that fetch from a world map
	/// </summary>
	[ShaderCollection("Sprites world map fetch", SchaderCollectionStorage.PreferIsolated)]
	public sealed class SpriteShadersVS_WorldMapSource
	: IDisposable
	{
		const string baseVS = "/fx/base/VS/";

		/// <summary>
		/// A single bool macro gives two variants: index 0 without vertex colour and index 1 with
		/// it.
		/// </summary>
		[ShaderDescriptor(baseVS + "/Sprites3d_WorldMapSource.fx", "VS", ShaderByteCodeType.VertexShader),
		 ShaderBoolMacro("ENABLE_VERTEX_COLOR") ]
		VertexShaderResource[] vs = null;
	
		/// <summary>
		/// Obtain shader for world map fetch
		/// </summary>
		public VertexShaderResource GetVertexShader(bool enableColor)
		{
			int index = enableColor ? (1) : (0);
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
