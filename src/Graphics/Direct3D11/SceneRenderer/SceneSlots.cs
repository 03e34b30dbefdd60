/*
 * Fixed register numbers shared with shaders: constant buffer slots 8 to 10, sampler slot 15, and
 * shader resource slots 80 to 90 for environment maps, light buffers, the G-buffer and the shadow
 * map.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)] // not visible to COM components
    public static class SceneSlots
    {
        public const Int32 LightInfoConstantBufferSlot = 10;
        public const Int32 ShadowInfoConstantBufferSlot = 9;
        public const Int32 LightMapConstantBufferSlot = 8;

        /// <summary>
        /// The environment map and light map samplers share slot 15, the highest of the 16 sampler
        /// slots (0 to 15) in Direct3D 11.
        /// </summary>
        public const Int32 EnvironmentMapSamplerSlot = 15;
        public const Int32 LightMapSamplerSlot = 15;

        /// <summary>
        /// Resource slots 80 to 90 lie within Direct3D 11's 128 shader resource slots, numbered 0
        /// to 127.
        /// </summary>
        public const Int32 EnvironmentMapTextureSlot = 80;
        public const Int32 IrradianceMapTextureSlot = 81;

        public const Int32 DirectionalLightBufferSlot = 82;
        public const Int32 PointLightBufferSlot = 83;
        public const Int32 SpotLightBufferSlot = 84;

        public const Int32 GBufferDiffuseTextureSlot = 85;
        public const Int32 GBufferNormalTextureSlot = 86;
        public const Int32 GBufferSpecularTextureSlot = 87;
        public const Int32 GBufferEmissiveTextureSlot = 88;
        public const Int32 GBufferDepthTextureSlot = 89;

        public const Int32 ShadowMapTextureSlot = 90;
    }
}
