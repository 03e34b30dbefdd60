/*
 * Returns one pixel-shader variant of a simply shaded sprite shader. Three arrays hold the
 * solid-color, single-texture and texture-array variants, and fog, input color, alpha clip and
 * normals form a four-bit index into the chosen array. Dispose releases all three arrays.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// Sprites with simple shading
	/// </summary>
	[ShaderCollection("Sprites with simple shading", SchaderCollectionStorage.PreferIsolated)]
	public sealed class SpriteShadersPSShading
	: IDisposable
	{
		const string basePS = "/fx/scene/materials/";
#pragma warning disable 0169
		/// <summary>
		/// Unlike the gbuffer collection, no RENDER_PATH macro is set. ENABLE_FOG is an extra bool
		/// macro and becomes the highest bit of the index, so indices 0 to 15 are read.
		/// </summary>
		[ShaderDescriptor(basePS + "/SpritesSimpleShading.fx", "PS", ShaderByteCodeType.PixelShader),
		 ShaderBoolMacro("ENABLE_FOG"), ShaderBoolMacro("ENABLE_INPUT_COLOR"), ShaderBoolMacro("ENABLE_ALPHACLIP"), ShaderBoolMacro("ENABLE_INPUT_NORMAL") ]
		PixelShaderResource[] ps_solidcolor = null;

		[ShaderDescriptor(basePS + "/SpritesSimpleShading.fx", "PS", ShaderByteCodeType.PixelShader), ShaderMacro("ENABLE_TEXTURE", "1"),
		 ShaderBoolMacro("ENABLE_FOG"), ShaderBoolMacro("ENABLE_INPUT_COLOR"), ShaderBoolMacro("ENABLE_ALPHACLIP"), ShaderBoolMacro("ENABLE_INPUT_NORMAL") ]
		PixelShaderResource[] ps_texture = null;

		[ShaderDescriptor(basePS + "/SpritesSimpleShading.fx", "PS", ShaderByteCodeType.PixelShader), ShaderMacro("ENABLE_TEXTURE_ARRAY", "1"),
		 ShaderBoolMacro("ENABLE_FOG"), ShaderBoolMacro("ENABLE_INPUT_COLOR"), ShaderBoolMacro("ENABLE_ALPHACLIP"), ShaderBoolMacro("ENABLE_INPUT_NORMAL") ]
		PixelShaderResource[] ps_texture_array = null;
#pragma warning restore 0169

		/// <summary>
		/// Get shader
		/// </summary>
		public PixelShaderResource GetPixelShader(bool enableFog, bool inputColor, bool useTexture, bool useTextureArray, bool alphaClip, bool passNormals)
		{
			PixelShaderResource[] ps_section;
			// A texture array takes precedence over a plain texture when both are requested.
			if (useTextureArray) ps_section = ps_texture_array;
			else if (useTexture) ps_section = ps_texture;
			else ps_section = ps_solidcolor;

			// For example, fog with alphaClip and passNormals gives 8+2+1=11, and no flags gives
			// the plain variant at 0.
			int index = 0;
			if (enableFog) index += 8;
			if (inputColor) index += 4;
			if (alphaClip) index += 2;
			if (passNormals) index += 1;

			return ps_section[index];
		}

		#region IDisposable Members

		public void Dispose()
		{
			Utilities.SafeDisposeAll(ps_solidcolor);
			Utilities.SafeDisposeAll(ps_texture);
			Utilities.SafeDisposeAll(ps_texture_array);
		}

		#endregion
	}
}
