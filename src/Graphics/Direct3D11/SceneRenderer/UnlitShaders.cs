/*
 * Hands out unlit pixel shaders from three effect files, plain, textured and clip-sphere. Each
 * family has two variants, with ENABLE_COLOR off at index 0 and on at index 1. The getters return
 * only the pixel shader and build no pipeline, so the caller supplies the vertex stage. The class
 * holds no device or triangle shaders, and Dispose just disposes the three arrays.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false), ShaderCollection("Unlit", SchaderCollectionStorage.PreferShared)]
    public class UnlitShaders : IDisposable
    {
        [ShaderDescriptor("/fx/scene/materials/UnlitPS.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_notexture;

        [ShaderDescriptor("/fx/scene/materials/UnlitPS_Textured.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_texture;

        [ShaderDescriptor("/fx/scene/materials/UnlitPS_ClipSphere.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_clipsphere;

        /// <summary>
        /// An enabled color moves the index from 0 to 1, picking the ENABLE_COLOR variant. The two
        /// getters below follow the same rule for their own arrays.
        /// </summary>
        public PixelShaderResource GetShader(bool enableColor)
        {
            var t = 0;
            if (enableColor) t++;
            return ps_notexture[t];
        }

        public PixelShaderResource GetShaderTextured(bool enableColor)
        {
            var t = 0;
            if (enableColor) t++;
            return ps_texture[t];
        }

        public PixelShaderResource GetShaderClipSphere(bool enableColor)
        {
            var t = 0;
            if (enableColor) t++;
            return ps_clipsphere[t];
        }

        public void Dispose()
        {
            // Disposes every variant in each of the three families.
            Utilities.SafeDisposeAll(ps_notexture);
            Utilities.SafeDisposeAll(ps_clipsphere);
            Utilities.SafeDisposeAll(ps_texture);
        }
    }
}
