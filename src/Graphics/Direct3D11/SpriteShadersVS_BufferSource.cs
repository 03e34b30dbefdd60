/*
 * Selects a sprite vertex shader that fetches its data from buffers. Four variant arrays
 * correspond to TEXTURESLICE_OUTPUT_MODE values 0 to 3, and five feature flags form a bit index
 * into the array chosen by SliceMode. Dispose releases all four arrays.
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
	/// Get sprite shaders that fetch from TBuffers or structured buffers
	/// </summary>
	[ShaderCollection("Sprite buffers fetch", SchaderCollectionStorage.PreferIsolated)]
	public sealed class SpriteShadersVS_BufferSource
	: IDisposable
	{
		/// <summary>
		/// Chooses the variant array. None, and any value outside the enum, fall back to the mode-0
		/// array.
		/// </summary>
		public enum SliceMode
		{
			None,
			VertexId,
			IdBuffer,
			AgeBuffer
		}

		const string baseVS = "/fx/base/VS/";
		
		/// <summary>
		/// GetVertexShader reads indices 0 to 31 here. The bit weights follow the bool macro order,
		/// so FETCH_USE_MODULO is 16 and ENABLE_INDEXLOOKUPTABLE_BUFFER is 1.
		/// </summary>
		[ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader),
		 ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "0"),
		 ShaderBoolMacro("FETCH_USE_MODULO"), ShaderBoolMacro("ENABLE_NORMAL_BUFFER"), ShaderBoolMacro("ENABLE_COLOR_BUFFER"), ShaderBoolMacro("ENABLE_SIZE_BUFFER"), ShaderBoolMacro("ENABLE_INDEXLOOKUPTABLE_BUFFER") ]
		VertexShaderResource[] vs_noslice = null;

		[ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader),
		 ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "1"),
		 ShaderBoolMacro("FETCH_USE_MODULO"), ShaderBoolMacro("ENABLE_NORMAL_BUFFER"), ShaderBoolMacro("ENABLE_COLOR_BUFFER"), ShaderBoolMacro("ENABLE_SIZE_BUFFER"), ShaderBoolMacro("ENABLE_INDEXLOOKUPTABLE_BUFFER") ]
		VertexShaderResource[] vs_slicevertexid = null;

		[ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader),
		 ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "2"),
		 ShaderBoolMacro("FETCH_USE_MODULO"), ShaderBoolMacro("ENABLE_NORMAL_BUFFER"), ShaderBoolMacro("ENABLE_COLOR_BUFFER"), ShaderBoolMacro("ENABLE_SIZE_BUFFER"), ShaderBoolMacro("ENABLE_INDEXLOOKUPTABLE_BUFFER") ]
		VertexShaderResource[] vs_slicemanual = null;

		[ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader),
		 ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "3"),
		 ShaderBoolMacro("FETCH_USE_MODULO"), ShaderBoolMacro("ENABLE_NORMAL_BUFFER"), ShaderBoolMacro("ENABLE_COLOR_BUFFER"), ShaderBoolMacro("ENABLE_SIZE_BUFFER"), ShaderBoolMacro("ENABLE_INDEXLOOKUPTABLE_BUFFER") ]
		VertexShaderResource[] vs_sliceage = null;

		/// <summary>
		/// Obtain shader for buffer fetch
		/// </summary>
		/// <param name="sliceMode">Slice emulation mode</param>
		public VertexShaderResource GetVertexShader(SliceMode sliceMode, bool useModulo, bool hasNormal, bool hasColor, bool hasSize, bool useIndex)
		{
			// Starting from vs_noslice makes it the default when no other mode matches.
			VertexShaderResource[] vs_section = vs_noslice;
			if (sliceMode == SliceMode.VertexId) vs_section = vs_slicevertexid;
			else if (sliceMode == SliceMode.IdBuffer) vs_section = vs_slicemanual;
			else if (sliceMode == SliceMode.AgeBuffer) vs_section = vs_sliceage;

			// For example, useModulo, hasColor and useIndex give 16+4+1=21, and all five flags
			// give 31.
			int index = 0;
			if (useModulo) index += 16;
			if (hasNormal) index += 8;
			if (hasColor) index += 4;
			if (hasSize) index += 2;
			if (useIndex) index += 1;

			return vs_section[index];
		}

		#region IDisposable Members

		public void Dispose()
		{
			Utilities.SafeDisposeAll(vs_noslice);
			Utilities.SafeDisposeAll(vs_slicemanual);
			Utilities.SafeDisposeAll(vs_slicevertexid);
			Utilities.SafeDisposeAll(vs_sliceage);
		}

		#endregion
	}
}
