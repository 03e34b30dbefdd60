/*
 * Selects a sprite vertex shader that fetches from raw buffers. Three variant arrays correspond to
 * the slice modes, and the normal, color and size flags form a three-bit index into the chosen
 * array. Dispose releases all three arrays.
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
	/// Get sprite shaders that fetch from Strucutred buffers
	/// </summary>
	[ShaderCollection("Sprites raw buffer fetch", SchaderCollectionStorage.PreferIsolated)]
	public sealed class SpriteShadersVS_RawBufferSource
	: IDisposable
	{
		/// <summary>
		/// Chooses the variant array. Manual maps to TEXTURESLICE_OUTPUT_MODE 2, and None, or any
		/// other value, uses vs_noslice.
		/// </summary>
		public enum SliceMode
		{
			None,
			VertexId,
			Manual
		}

		const string baseVS = "/fx/base/VS/";
		
		/// <summary>
		/// Unlike the other two arrays, this one sets no TEXTURESLICE_OUTPUT_MODE macro.
		/// </summary>
		[ShaderDescriptor(baseVS + "/Sprites3d_RawSource.fx", "VS", ShaderByteCodeType.VertexShader),
		 ShaderBoolMacro("ENABLE_NORMAL_BUFFER"), ShaderBoolMacro("ENABLE_COLOR_BUFFER"), ShaderBoolMacro("ENABLE_SIZE_BUFFER") ]
		VertexShaderResource[] vs_noslice = null;

		[ShaderDescriptor(baseVS + "/Sprites3d_RawSource.fx", "VS", ShaderByteCodeType.VertexShader),
		 ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "1"),
		 ShaderBoolMacro("ENABLE_NORMAL_BUFFER"), ShaderBoolMacro("ENABLE_COLOR_BUFFER"), ShaderBoolMacro("ENABLE_SIZE_BUFFER") ]
		VertexShaderResource[] vs_slicevertexid = null;

		[ShaderDescriptor(baseVS + "/Sprites3d_RawSource.fx", "VS", ShaderByteCodeType.VertexShader),
		 ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "2"),
		 ShaderBoolMacro("ENABLE_NORMAL_BUFFER"), ShaderBoolMacro("ENABLE_COLOR_BUFFER"), ShaderBoolMacro("ENABLE_SIZE_BUFFER") ]
		VertexShaderResource[] vs_slicemanual = null;
	
		/// <summary>
		/// Obtain shader for buffer fetch
		/// </summary>
		/// <param name="sliceMode">Slice emulation mode</param>
		public VertexShaderResource GetVertexShader(SliceMode sliceMode, bool hasNormal, bool hasColor, bool hasSize)
		{
			// Starting from vs_noslice makes it the default for None.
			VertexShaderResource[] vs_section = vs_noslice;
			if (sliceMode == SliceMode.VertexId) vs_section = vs_slicevertexid;
			else if (sliceMode == SliceMode.Manual) vs_section = vs_slicemanual;

			// The index ranges from 0 to 7. For example, hasColor and hasSize without normals give
			// 2+1=3.
			int index = 0;
			if (hasNormal) index += 4;
			if (hasColor) index += 2;
			if (hasSize) index += 1;

			return vs_section[index];
		}

		#region IDisposable Members

		public void Dispose()
		{
			Utilities.SafeDisposeAll(vs_noslice);
			Utilities.SafeDisposeAll(vs_slicemanual);
			Utilities.SafeDisposeAll(vs_slicevertexid);
		}

		#endregion
	}
}
