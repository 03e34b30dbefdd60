/*
 * Picks precompiled sprite shader variants out of arrays by turning boolean options into an array
 * index. The three classes follow one pattern: each declares variant arrays from a single effect
 * file, with fixed ShaderMacro settings per array and ShaderBoolMacro attributes for the options
 * that can be switched. Each getter first chooses an array from the texture options, then adds up
 * power-of-two weights for the remaining flags to get the index. The shading geometry class adds a
 * normals flag as the lowest bit, which doubles its index range, and the pixel shader class
 * switches only input color and alpha clip. Dispose hands every array to Utilities.SafeDisposeAll.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{
    [ShaderCollection("Sprite Geometry Shaders", SchaderCollectionStorage.PreferIsolated)]
    public sealed class SpriteShadersGS : IDisposable
    {
        const string baseGS = "/fx/base/GS/";

        /// <summary>
        /// Holds the variants for sprites without texture coordinates, with OUTPUT_TEXCOORD forced
        /// to 0. The four toggled macros match the four flags that GetGeometryShader weights 8, 4,
        /// 2 and 1, and they are listed here in that same order.
        /// </summary>
        [ShaderDescriptor(baseGS + "Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("OUTPUT_TEXCOORD", "0")]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        GeometryShaderResource[] gs_no_uv;

        [ShaderDescriptor(baseGS + "Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        GeometryShaderResource[] gs_uv;

        [ShaderDescriptor(baseGS + "Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_TEXTUREINDEX", "1")]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        GeometryShaderResource[] gs_uv_slice;

        /// <summary>
        /// Texture coordinate output chooses the array first, so enableTextureIndex only counts
        /// when outputTexCoord is true. With outputTexCoord false it is ignored and gs_no_uv is
        /// used.
        /// </summary>
        public GeometryShaderResource GetGeometryShader(bool inputColor, bool inputSize, bool screenSpaceColor, bool screenSpaceSize, bool outputTexCoord, bool enableTextureIndex)
        {
            GeometryShaderResource[] geometryShaders;
            if (outputTexCoord)
            {
                if (enableTextureIndex)
                    geometryShaders = gs_uv_slice;
                else
                    geometryShaders = gs_uv;
            }
            else geometryShaders = gs_no_uv;

            // The index is a 4-bit mask from 0 to 15: screen-space color adds 8, screen-space size
            // 4, input color 2 and input size 1. For example, screenSpaceColor and inputColor true
            // with the rest false gives 8 + 2 = 10.
            int ndx = 0;
            if(screenSpaceColor) ndx += 8;
            if(screenSpaceSize) ndx += 4;
            if(inputColor) ndx += 2;
            if(inputSize) ndx += 1;
            // The array must hold a variant at every index the flags can produce, laid out in this
            // bit order; a shorter array throws IndexOutOfRangeException.
            return geometryShaders[ndx];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(gs_no_uv);
            Utilities.SafeDisposeAll(gs_uv);
            Utilities.SafeDisposeAll(gs_uv_slice);
        }
    }

    [ShaderCollection("Sprite geometry shaders (with normals)", SchaderCollectionStorage.PreferIsolated)]
    public sealed class SpriteShadersGSShading : IDisposable
    {
        const string baseGS = "/fx/base/GS/";

        /// <summary>
        /// Unlike the plain class, every array here sets OUTPUT_WORLDPOSITION to 1 and toggles
        /// ENABLE_NORMAL as a fifth option. ENABLE_NORMAL is listed last, matching its weight of 1
        /// in GetGeometryShader.
        /// </summary>
        [ShaderDescriptor(baseGS + "Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("OUTPUT_TEXCOORD", "0")]
        [ShaderMacro("OUTPUT_WORLDPOSITION", "1")]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        GeometryShaderResource[] gs_no_uv;

        [ShaderDescriptor(baseGS + "Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("OUTPUT_WORLDPOSITION", "1")]
        GeometryShaderResource[] gs_uv;

        [ShaderDescriptor(baseGS + "Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_TEXTUREINDEX", "1")]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SCREEN_SPACE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("OUTPUT_WORLDPOSITION", "1")]
        GeometryShaderResource[] gs_uv_slice;

        /// <summary>
        /// Chooses the array the same way as the plain sprite class, so the texture index is
        /// honoured only when texture coordinates are output.
        /// </summary>
        public GeometryShaderResource GetGeometryShader(bool inputColor, bool inputSize, bool screenSpaceColor, bool screenSpaceSize, bool passNormals, bool outputTexCoord, bool enableTextureIndex)
        {
            GeometryShaderResource[] geometryShaders;
            if (outputTexCoord)
            {
                if (enableTextureIndex)
                    geometryShaders = gs_uv_slice;
                else
                    geometryShaders = gs_uv;
            }
            else geometryShaders = gs_no_uv;

            // The index is a 5-bit mask from 0 to 31: each weight is double the plain class's
            // weight, and passNormals takes bit 0. For example, screenSpaceSize, inputSize and
            // passNormals true gives 8 + 2 + 1 = 11.
            int ndx = 0;
            if (screenSpaceColor) ndx += 16;
            if (screenSpaceSize) ndx += 8;
            if (inputColor) ndx += 4;
            if (inputSize) ndx += 2;
            if (passNormals) ndx += 1;
            return geometryShaders[ndx];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(gs_no_uv);
            Utilities.SafeDisposeAll(gs_uv);
            Utilities.SafeDisposeAll(gs_uv_slice);
        }
    }

    [ShaderCollection("Flat spirte pixel shaders", SchaderCollectionStorage.PreferIsolated)]
    public sealed class SpriteShadersPS : IDisposable
    {
        const string basePS = "/fx/base/PS/";

        /// <summary>
        /// Holds the untextured variants; the two toggled macros follow the order of
        /// GetPixelShader's weights, input color 2 and then alpha clip 1.
        /// </summary>
        [ShaderDescriptor(basePS + "Sprites3d.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("ENABLE_INPUT_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_ALPHACLIP", ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] ps_solidcolor;

        [ShaderDescriptor(basePS + "Sprites3d.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("ENABLE_TEXTURE", "1")]
        [ShaderBoolMacro("ENABLE_INPUT_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_ALPHACLIP", ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] ps_texture;

        [ShaderDescriptor(basePS + "Sprites3d.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("ENABLE_TEXTURE_ARRAY", "1")]
        [ShaderBoolMacro("ENABLE_INPUT_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_ALPHACLIP", ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] ps_texture_array;

        /// <summary>
        /// A texture array takes precedence, so when useTextureArray is true, useTexture is not
        /// checked. Only inputColor and alphaClip pick the variant, giving an index from 0 to 3;
        /// for example, inputColor true and alphaClip false selects index 2.
        /// </summary>
        public PixelShaderResource GetPixelShader(bool inputColor, bool useTexture, bool useTextureArray, bool alphaClip)
        {
            PixelShaderResource[] shaders;
            if (useTextureArray) shaders = ps_texture_array;
            else if (useTexture) shaders = ps_texture;
            else shaders = ps_solidcolor;

            int ndx = 0;
            if (inputColor) ndx += 2;
            if (alphaClip) ndx += 1;

            return shaders[ndx];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(ps_solidcolor);
            Utilities.SafeDisposeAll(ps_texture);
            Utilities.SafeDisposeAll(ps_texture_array);
        }
    }
}
