/*
 * Selects a textured PBR pixel shader from two 256-entry variant arrays. Both arrays are built
 * from Textured_Pbr_PS.fx with fixed distribution, shadowing and Fresnel modes. SHADING_WORKFLOW
 * is 0 for the specular array and 1 for the metallic array. The renderer options choose the array
 * through ShadingModel, and eight flags from the renderer options and texture map options form an
 * index that picks the variant. GetPixelShader returns just that shader. GetPipeline also pairs it
 * with the vertex shader from the given vertex fetcher. Dispose disposes both arrays.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false), ShaderCollection("Pbr - Advanced", SchaderCollectionStorage.PreferShared)]
    public class PbrShadersSelector : IDisposable
    {
        /// <summary>
        /// The mode values go into both arrays' macros, so every variant shares them.
        /// </summary>
        const string NormalDistributionMode = "0";
        const string GeometricShadowingMode = "4";
        const string FresnelMode = "1";

        protected Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// There are eight on/off macros, giving 2^8 = 256 variants. The index code gives
        /// ENABLE_COLOR bit 7, down to ENABLE_EMISSIVE_TEXTURE at bit 0, which matches the order of
        /// the attributes.
        /// </summary>
        [ShaderDescriptor("/fx/scene/materials/Textured_Pbr_PS.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("SHADING_WORKFLOW", "0")]
        [ShaderMacro("NORMALDISTRIBUTION_MODE", NormalDistributionMode)]
        [ShaderMacro("GEOMETRICSHADOWING_MODE", GeometricShadowingMode)]
        [ShaderMacro("FRESNEL_MODE", FresnelMode)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("FLAT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("INVERT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_DIFFUSE_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SPECULAR_METAL_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_ROUGHNESS_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_NORMAL_MAP", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_EMISSIVE_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_specular;

        const int fresnelCount = 3;
        const int fresnelGeomCount = 21;

        [ShaderDescriptor("/fx/scene/materials/Textured_Pbr_PS.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("SHADING_WORKFLOW", "1")]
        [ShaderMacro("NORMALDISTRIBUTION_MODE", NormalDistributionMode)]
        [ShaderMacro("GEOMETRICSHADOWING_MODE", GeometricShadowingMode)]
        [ShaderMacro("FRESNEL_MODE", FresnelMode)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("FLAT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("INVERT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_DIFFUSE_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SPECULAR_METAL_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_ROUGHNESS_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_NORMAL_MAP", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_EMISSIVE_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_metallic;

        public PixelShaderResource GetPixelShader(GeometryRendererOptions rendererOptions, TextureMapOptions mapOptions)
        {
            // Only ShadingModel.PbrSpecular picks the specular array. Any other shading model gets
            // the metallic array.
            var psarr = rendererOptions.ShadingModel == ShadingModel.PbrSpecular ? ps_specular : ps_metallic;
            var t = 0;
            // Example: source color plus a normal map gives 128 + 2 = 130. Every flag set gives
            // 255, the last entry.
            if (rendererOptions.SourceProvidesColor) t += 1 << 7;
            if (rendererOptions.FlatNormalsEnabled) t += 1 << 6;
            if (rendererOptions.FlipNormals) t += 1 << 5;
            if (mapOptions.DiffuseEnabled) t += 1 << 4;
            if (mapOptions.SpecularMetalEnabled) t += 1 << 3;
            if (mapOptions.RoughnessEnabled) t += 1 << 2;
            if (mapOptions.NormalMapEnabled) t += 1 << 1;
            if (mapOptions.EmissiveEnabled) t += 1 << 0;
            return psarr[t];
        }

        /// <summary>
        /// Builds the same index as GetPixelShader, so the two bit layouts must stay identical or
        /// the pipeline and the standalone shader will disagree.
        /// </summary>
        public PipelineState GetPipeline(IGeometryVertexFetcher vertexFetcher, GeometryRendererOptions rendererOptions, TextureMapOptions mapOptions)
        {
            // The vertex shader comes from the fetcher for these renderer options. This class
            // supplies only the pixel stage.
            var geomshader = vertexFetcher.GetVertexfetcher(rendererOptions);
            var psarr = rendererOptions.ShadingModel == ShadingModel.PbrSpecular ? ps_specular : ps_metallic;

            var t = 0;
            if (rendererOptions.SourceProvidesColor) t += 1 << 7;
            if (rendererOptions.FlatNormalsEnabled) t += 1 << 6;
            if (rendererOptions.FlipNormals) t += 1 << 5;
            if (mapOptions.DiffuseEnabled) t += 1 << 4;
            if (mapOptions.SpecularMetalEnabled) t += 1 << 3;
            if (mapOptions.RoughnessEnabled) t += 1 << 2;
            if (mapOptions.NormalMapEnabled) t += 1 << 1;
            if (mapOptions.EmissiveEnabled) t += 1 << 0;
            return PipelineState.VSPS(geomshader, psarr[t]);
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(ps_metallic);
            Utilities.SafeDisposeAll(ps_specular);
        }
    }
}
