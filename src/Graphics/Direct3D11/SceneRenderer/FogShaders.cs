/*
 * Selects fog pixel shader variants and pairs each with the shared full-screen-triangle vertex
 * shader. Plain fog comes from an array of 8 variants, indexed by three on/off options. Volume fog
 * comes from two arrays, one with the sun and one without, indexed by march step count. Volumetric
 * fog comes from one array indexed by step count. The constructor gets triShaders from the
 * device's factory, and Dispose releases it and disposes every shader array.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{

    [ComVisible(false), ShaderCollection("Post : Fog", SchaderCollectionStorage.PreferShared)]
    public sealed class FogShaders : IDisposable
    {
        const string baseEffectPath = "/fx/scene/postprocessing/";

        Direct3D11GraphicsDevice graphicsDevice;
        FullScreenTriangleShaders triShaders;

        /// <summary>
        /// The three on/off macros give 8 variants. GetPipelineState treats ENABLE_SUN as bit 2,
        /// ENABLE_PLANE as bit 1 and ENABLE_DENSITY_MAP as bit 0, which matches the order of the
        /// attributes.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "/Fog.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("ENABLE_SUN", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_PLANE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_DENSITY_MAP", ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] pixelShaders;

        /// <summary>
        /// One variant per StepCount value. The step getters index this array from 0 to 8, so it
        /// needs at least 9 entries.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "/Fog_Volume.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("ENABLE_SUN", "1")]
        [ShaderEnumMacroRange("NB_STEPS", typeof(StepCount))]
        PixelShaderResource[] pixelShaders_Volume_Sun;

        [ShaderDescriptor(baseEffectPath + "/Fog_Volume.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("ENABLE_SUN", "0")]
        [ShaderEnumMacroRange("NB_STEPS", typeof(StepCount))]
        PixelShaderResource[] pixelShaders_Volume_NoSun;

        [ShaderDescriptor(baseEffectPath + "/VolumetricFog.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("NB_STEPS", typeof(StepCount))]
        PixelShaderResource[] pixelShaders_Volumetric;


        /// <summary>
        /// The values are the literal step counts, not array positions. The getters map them to
        /// indices 0 to 8 in declaration order.
        /// </summary>
        public enum StepCount
        {
            _2 = 2,
            _4 = 4,
            _8 = 8,
            _16 = 16,
            _32 = 32,
            _64 = 64,
            _96 = 96,
            _128 = 128,
            _256 = 256
        }


        public FogShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        public PipelineState GetPipelineState(bool enableSun, bool enablePlane, bool enableDensityMap)
        {
            // Example: sun on, plane off, density map on gives 4 + 0 + 1 = 5. All three on gives
            // 7, the last of the 8 entries.
            var t = (enableSun ? 4 : 0) + (enablePlane ? 2 : 0) + (enableDensityMap ? 1 : 0);
            var ps = pixelShaders[t];
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps);
        }

        public PipelineState GetPipelineState_Volume(bool enableSun, StepCount stepCount)
        {
            int index;
            switch (stepCount)
            {
                // Example: StepCount._96 maps to index 6. A value outside the enum falls to the
                // default case and gets index 0, the 2-step shader.
                case StepCount._2: index = 0; break;
                case StepCount._4: index = 1; break;
                case StepCount._8: index = 2; break;
                case StepCount._16: index = 3; break;
                case StepCount._32: index = 4; break;
                case StepCount._64: index = 5; break;
                case StepCount._96: index = 6; break;
                case StepCount._128: index = 7; break;
                case StepCount._256: index = 8; break;
                default: index = 0; break;
            }

            // The sun flag only picks which array to use. Both arrays share the same step index.
            var pss = enableSun ? pixelShaders_Volume_Sun : pixelShaders_Volume_NoSun;
            var ps = pss[index];
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps);
        }


        /// <summary>
        /// Uses the same step-to-index mapping as GetPipelineState_Volume. If StepCount changes,
        /// both switches must change with it.
        /// </summary>
        public PipelineState GetPipelineState_Volumetric(StepCount stepCount)
        {
            int index;
            switch (stepCount)
            {
                case StepCount._2: index = 0; break;
                case StepCount._4: index = 1; break;
                case StepCount._8: index = 2; break;
                case StepCount._16: index = 3; break;
                case StepCount._32: index = 4; break;
                case StepCount._64: index = 5; break;
                case StepCount._96: index = 6; break;
                case StepCount._128: index = 7; break;
                case StepCount._256: index = 8; break;
                default: index = 0; break;
            }

            var pss = pixelShaders_Volumetric;
            var ps = pss[index];
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps);
        }

        public void Dispose()
        {
            // Releases the factory-owned triangle shaders, then disposes every variant in each
            // array.
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDisposeAll(pixelShaders);
            Utilities.SafeDisposeAll(pixelShaders_Volume_NoSun);
            Utilities.SafeDisposeAll(pixelShaders_Volume_Sun);
            Utilities.SafeDisposeAll(pixelShaders_Volumetric);
        }
    }
}
