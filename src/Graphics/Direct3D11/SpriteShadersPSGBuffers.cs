/*
 * Returns one pixel-shader variant of a sprite shader compiled with RENDER_PATH 2 for gbuffer
 * output. Three arrays hold the solid-color, single-texture and texture-array variants, and three
 * flags pick the entry within the array. Dispose releases every variant in all three arrays.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// Sprites rendered to gbuffers
	/// </summary>
	[ShaderCollection("Sprites to gbuffers", SchaderCollectionStorage.PreferIsolated)]
	public sealed class SpriteShadersPSGBuffers
	: IDisposable
	{
		const string basePS = "/fx/scene/materials/";
#pragma warning disable 0169
		/// <summary>
		/// GetPixelShader reads indices 0 to 7 from each array. Its bit weights follow the order of
		/// the bool macros, so the first macro is the highest bit.
		/// </summary>
		[ShaderDescriptor(basePS + "/SpritesSimpleShading.fx", "PS", ShaderByteCodeType.PixelShader), ShaderMacro("RENDER_PATH", "2"),
		 ShaderBoolMacro("ENABLE_INPUT_COLOR"), ShaderBoolMacro("ENABLE_ALPHACLIP"), ShaderBoolMacro("ENABLE_INPUT_NORMAL") ]
		PixelShaderResource[] ps_solidcolor = null;

		[ShaderDescriptor(basePS + "/SpritesSimpleShading.fx", "PS", ShaderByteCodeType.PixelShader), ShaderMacro("ENABLE_TEXTURE", "1"), ShaderMacro("RENDER_PATH", "2"),
		 ShaderBoolMacro("ENABLE_INPUT_COLOR"), ShaderBoolMacro("ENABLE_ALPHACLIP"), ShaderBoolMacro("ENABLE_INPUT_NORMAL") ]
		PixelShaderResource[] ps_texture = null;

		[ShaderDescriptor(basePS + "/SpritesSimpleShading.fx", "PS", ShaderByteCodeType.PixelShader), ShaderMacro("ENABLE_TEXTURE_ARRAY", "1"), ShaderMacro("RENDER_PATH", "2"),
		 ShaderBoolMacro("ENABLE_INPUT_COLOR"), ShaderBoolMacro("ENABLE_ALPHACLIP"), ShaderBoolMacro("ENABLE_INPUT_NORMAL") ]
		PixelShaderResource[] ps_texture_array = null;
#pragma warning restore 0169

		/// <summary>
		/// Get shader
		/// </summary>
		public PixelShaderResource GetPixelShader(bool inputColor, bool useTexture, bool useTextureArray, bool alphaClip, bool passNormals)
		{
			PixelShaderResource[] ps_section;
			// A texture array takes precedence over a plain texture when both are requested.
			if (useTextureArray) ps_section = ps_texture_array;
			else if (useTexture) ps_section = ps_texture;
			else ps_section = ps_solidcolor;

			// For example, inputColor and passNormals without alphaClip give 4+1=5, and all three
			// flags give 7.
			int index = 0;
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
