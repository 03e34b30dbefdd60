/*
 * Selects pixel shader variants of Textured_Pbr_PS.fx for materials. Two arrays hold the specular
 * and metallic workflows, set by SHADING_WORKFLOW 0 and 1 with RENDER_PATH fixed at 2, and each
 * array spans eight bool macros. GetPixelShader and GetPipeline work out the same index from the
 * renderer options and the texture map options. GetPipeline also asks the vertex fetcher for a
 * vertex shader and pairs the two, and Dispose disposes both arrays.
 */
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SeldaVik.Core.Graphics.Lights;

using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;
using Resource = SharpDX.Direct3D11.Resource;
using RectangleF = SharpDX.RectangleF;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
	using System;
	using System.Runtime.InteropServices;
	using Core;
	using Core.Graphics;

	[ShaderCollection("Pbr gbuffers", SchaderCollectionStorage.PreferShared)]
	[ComVisible(false)]
	public class GBufferWriteShaders : IDisposable
	{
		[ShaderDescriptor("/fx/scene/materials/Textured_Pbr_PS.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderMacro("SHADING_WORKFLOW", "0")]
		[ShaderMacro("RENDER_PATH", "2")]

		[ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderBoolMacro("FLAT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderBoolMacro("INVERT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]

		[ShaderBoolMacro("ENABLE_DIFFUSE_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderBoolMacro("ENABLE_SPECULAR_METAL_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderBoolMacro("ENABLE_ROUGHNESS_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderBoolMacro("ENABLE_NORMAL_MAP", ShaderBoolMacro.Mode.ZeroOne)]
		[ShaderBoolMacro("ENABLE_EMISSIVE_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
		protected PixelShaderResource[] ps_specular;


		[ShaderDescriptor("/fx/scene/materials/Textured_Pbr_PS.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderMacro("SHADING_WORKFLOW", "1")]
		[ShaderMacro("RENDER_PATH", "2")]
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
			// Any shading model other than PbrSpecular falls through to the metallic set.
			PixelShaderResource[] shaders = rendererOptions.ShadingModel == ShadingModel.PbrSpecular ? ps_specular : ps_metallic;

			// The index is an 8-bit number with one bit per flag, weighted 128 down to 1 in the
			// order the bool macros are declared on the arrays, so it ranges from 0 to 255; for
			// example, a diffuse texture plus a normal map and nothing else gives 16 + 2 = 18.
			int mapIndex = 0;
			if ( rendererOptions.SourceProvidesColor ) mapIndex += 128;
			if ( rendererOptions.FlatNormalsEnabled ) mapIndex += 64;
			if ( rendererOptions.FlipNormals ) mapIndex += 32;

			if (mapOptions.DiffuseEnabled) mapIndex += 16;

			if (mapOptions.SpecularMetalEnabled) mapIndex += 8;
			if (mapOptions.RoughnessEnabled) mapIndex += 4;

			if (mapOptions.NormalMapEnabled) mapIndex += 2;
			if (mapOptions.EmissiveEnabled) mapIndex += 1;
			return shaders[mapIndex];
		}

		public PipelineState GetPipeline(IGeometryVertexFetcher vertexFetcher, GeometryRendererOptions rendererOptions, TextureMapOptions mapOptions)
		{
			// The vertex shader is chosen by the fetcher from the same renderer options. The pixel
			// shader selection below repeats GetPixelShader step for step, so any change to the
			// bit weights must be made in both methods.
			var vs = vertexFetcher.GetVertexfetcher(rendererOptions);
			PixelShaderResource[] shaders = rendererOptions.ShadingModel == ShadingModel.PbrSpecular ? ps_specular : ps_metallic;

			int mapIndex = 0;
			if ( rendererOptions.SourceProvidesColor ) mapIndex += 128;
			if ( rendererOptions.FlatNormalsEnabled ) mapIndex += 64;
			if ( rendererOptions.FlipNormals ) mapIndex += 32;

			if (mapOptions.DiffuseEnabled) mapIndex += 16;

			if (mapOptions.SpecularMetalEnabled) mapIndex += 8;
			if (mapOptions.RoughnessEnabled) mapIndex += 4;

			if (mapOptions.NormalMapEnabled) mapIndex += 2;
			if (mapOptions.EmissiveEnabled) mapIndex += 1;
			PixelShaderResource ps = shaders[mapIndex];
			return PipelineState.VSPS(vs, ps);
		}

		public void Dispose()
		{
			// Disposes the variants in both workflow arrays.
			ps_metallic.SafeDisposeAll();
			ps_specular.SafeDisposeAll();
		}
	}
}
