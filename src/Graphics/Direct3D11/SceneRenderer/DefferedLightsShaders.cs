/*
 * Holds the shader variants for the deferred lighting passes and hands them out as pipeline
 * states. Each shader field is described by attributes giving its effect file, entry point, stage
 * and preprocessor macros, and the fields carrying enum or bool macro ranges are arrays indexed by
 * the chosen option. The public methods turn their options into an array index and pair the chosen
 * pixel shader with the shared full-screen triangle vertex shader. PointQuad instead uses its own
 * vertex, geometry and pixel shaders, and PointTiled returns a compute shader. Dispose hands the
 * borrowed triangle collection back to its factory and disposes the shader fields.
 */
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

using Buffer            = SharpDX.Direct3D11.Buffer;
using Device            = SharpDX.Direct3D11.Device;
using Resource          = SharpDX.Direct3D11.Resource;
using RectangleF        = SharpDX.RectangleF;
using SeldaVik.Core.Graphics.Lights;
using System.Runtime.InteropServices;


namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
	using System;
	using Core;
	using Core.Graphics;

	[ShaderCollection("Particles : deffered lights", SchaderCollectionStorage.PreferShared)]
	[ComVisible(false)]
	public class DefferedLightsShaders : IDisposable
	{
		/// <summary>
		/// Prefix joined to each file name in the ShaderDescriptor attributes below.
		/// </summary>
		const string baseEffectPath = @"/fx/scene/postprocessing/lights/";

		/// <summary>
		/// Kept so that Dispose can return triShaders to the same ShaderCollectionFactory it came
		/// from.
		/// </summary>
		Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// Supplies the full-screen triangle vertex shader used by every VSPS pipeline in this
		/// class; it is created in the constructor and released, not disposed, in Dispose.
		/// </summary>
		FullScreenTriangleShaders triShaders;


		[ShaderDescriptor(baseEffectPath + "DirectionalLightPbr_Simple.fx", "PS", ShaderByteCodeType.PixelShader)]
		protected PixelShaderResource ps_directional;
		

		/// <summary>
		/// Indexed by (int)LightMapMode in DirectionalLightMap, so its entries follow the
		/// LIGHTMAP_MODE range over that enum.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "DirectionalLightPbr_LightMap.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderMacro("LIGHTMAP_ENABLED", "1")]
		[ShaderEnumMacroRange("LIGHTMAP_MODE", typeof(LightMapMode))]
		protected PixelShaderResource[] ps_directional_lightmap;


		[ShaderDescriptor(baseEffectPath + "PointLightPbr_Simple.fx", "PS", ShaderByteCodeType.PixelShader)]
		protected PixelShaderResource ps_point_simple;

		[ShaderDescriptor(baseEffectPath + "TiledLightPbr.fx", "CS", ShaderByteCodeType.ComputeShader)]
		protected ComputeShaderResource cs_point_tile;

		[ShaderDescriptor(baseEffectPath + "PointLightPbr_Quad.fx", "VS", ShaderByteCodeType.VertexShader)]
		protected VertexShaderResource vs_point_quad;
		[ShaderDescriptor(baseEffectPath + "PointLightPbr_Quad.fx", "GS", ShaderByteCodeType.GeometryShader)]
		protected GeometryShaderResource gs_point_quad;
		[ShaderDescriptor(baseEffectPath + "PointLightPbr_Quad.fx", "PS", ShaderByteCodeType.PixelShader)]
		protected PixelShaderResource ps_point_quad;
		

		[ShaderDescriptor(baseEffectPath + "SpotLightPbr_Simple.fx", "PS", ShaderByteCodeType.PixelShader)]
		protected PixelShaderResource ps_spot_simple;

		[ShaderDescriptor(baseEffectPath + "SpotLightPbr_LightMap.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderMacro("LIGHTMAP_ENABLED", "1")]
		[ShaderEnumMacroRange("LIGHTMAP_MODE", typeof(LightMapMode))]
		protected PixelShaderResource[] ps_spot_lightmap;

		/// <summary>
		/// Two enum ranges make a two-dimensional set held in one array; SpotLightMap_Shadow reads
		/// it as filter * 4 + mode.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "SpotLightPbr_Shadow.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderMacro( "LIGHTMAP_ENABLED", "1" )]
		[ShaderEnumMacroRange("SHADOW_FILTER", typeof(ShadowFilter))]
		[ShaderEnumMacroRange("LIGHTMAP_MODE", typeof(LightMapMode))]
		protected PixelShaderResource[] ps_spot_shadow_lightmap;


		[ShaderDescriptor(baseEffectPath + "DirectionaLightPbr_Shadow.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderEnumMacroRange("SHADOW_FILTER", typeof(ShadowFilter))]
		protected PixelShaderResource[] ps_directional_shadow;

		/// <summary>
		/// Same effect file as ps_directional_shadow but with light maps enabled;
		/// DirectionalLightMap_Shadow reads it as filter * 4 + mode.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "DirectionaLightPbr_Shadow.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderMacro("LIGHTMAP_ENABLED", "1")]
		[ShaderEnumMacroRange("SHADOW_FILTER", typeof(ShadowFilter))]
		[ShaderEnumMacroRange("LIGHTMAP_MODE", typeof(LightMapMode))]
		protected PixelShaderResource[] ps_directional_shadow_lightmap;

		[ShaderDescriptor( baseEffectPath + "SpotLightPbr_Shadow.fx", "PS", ShaderByteCodeType.PixelShader )]
		[ShaderEnumMacroRange("SHADOW_FILTER", typeof(ShadowFilter ))]
		protected PixelShaderResource[] ps_spot_shadow;


		/// <summary>
		/// Environment reads entry 0 without irradiance and entry 1 with it, which matches the
		/// ZeroOne mode of ENABLE_IRRADIANCE.
		/// </summary>
		[ShaderDescriptor( baseEffectPath + "Environment.fx", "PS", ShaderByteCodeType.PixelShader )]
		[ShaderBoolMacro("ENABLE_IRRADIANCE", ShaderBoolMacro.Mode.ZeroOne)]
		protected PixelShaderResource[] ps_environment;
		

		/// <summary>
		/// The constructor sets only the device and the triangle shaders; it does not assign the
		/// attributed shader fields.
		/// </summary>
		public DefferedLightsShaders(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}


		public PipelineState SimpleDirectional()
		{
			return PipelineState.VSPS( triShaders.VS_FullScreenTriangle_Position_UV, ps_directional );
		}


		public PipelineState SimplePoint()
		{
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_point_simple);
		}
		/// <summary>
		/// Point quads do not use the full-screen triangle: vertex, geometry and pixel shaders all
		/// come from PointLightPbr_Quad.fx.
		/// </summary>
		public PipelineState PointQuad()
		{
			return PipelineState.VS_GS_PS( vs_point_quad, gs_point_quad, ps_point_quad );
		}
		/// <summary>
		/// Returns the bare compute shader rather than a PipelineState, because a compute dispatch
		/// has no vertex or pixel stage to pair it with.
		/// </summary>
		public ComputeShaderResource PointTiled()
		{
			return cs_point_tile;
		}

		public PipelineState SimpleSpot()
		{
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_spot_simple);
		}

		public PipelineState SpotLightMap( LightMapMode mode )
		{
			// The enum value is used directly as the index, so a value outside the array's range
			// throws IndexOutOfRangeException.
			int index = (int)mode;
			return PipelineState.VSPS( triShaders.VS_FullScreenTriangle_Position_UV, ps_spot_lightmap[ index ] );
		}
		

		public PipelineState DirectionalShadow( ShadowFilter filter )
		{
			int index = (int)filter;
			return PipelineState.VSPS( triShaders.VS_FullScreenTriangle_Position_UV, ps_directional_shadow[index] );
		}

		public PipelineState DirectionalLightMap( LightMapMode mode )
		{
			int index = (int)mode;
			return PipelineState.VSPS( triShaders.VS_FullScreenTriangle_Position_UV, ps_directional_lightmap[ index ] );
		}

		public PipelineState DirectionalLightMap_Shadow( LightMapMode mode, ShadowFilter filter )
		{
			int index = (int)mode;
			int shadow = (int)filter;
			// Each shadow filter owns a block of four entries and the light map mode picks one
			// within it; for example, filter 1 with mode 2 gives 1 * 4 + 2 = 6.
			shadow *= 4;
			return PipelineState.VSPS( triShaders.VS_FullScreenTriangle_Position_UV, ps_directional_shadow_lightmap[shadow + index] );
		}

		public PipelineState SpotLightMap_Shadow( LightMapMode mode, ShadowFilter filter )
		{
			int index = (int)mode;
			int shadow = (int)filter;
			// Same block layout as DirectionalLightMap_Shadow, applied to ps_spot_shadow_lightmap.
			shadow *= 4;
			return PipelineState.VSPS( triShaders.VS_FullScreenTriangle_Position_UV, ps_spot_shadow_lightmap[shadow + index] );
		}

		public PipelineState SpotShadow(ShadowFilter filter)
		{
			int index = (int)filter;
			return PipelineState.VSPS( triShaders.VS_FullScreenTriangle_Position_UV, ps_spot_shadow[index] );
		}



		public PipelineState Environment(bool irradiance)
		{
			// Maps false to entry 0 and true to entry 1.
			int index = irradiance ? 1 : 0;
			return PipelineState.VSPS( triShaders.VS_FullScreenTriangle_Position_UV, ps_environment[index] );
		}


		


		public void Dispose()
		{
			// triShaders was obtained from CreateShaderCollection, so it goes back to the factory
			// through Release instead of being disposed here.
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);


			// Utilities.SafeDispose disposes the field and sets it to null, so a second call to
			// Dispose passes over it.
			Utilities.SafeDispose( ref ps_directional );
			ps_directional_lightmap.SafeDisposeAll();
			ps_directional_shadow.SafeDisposeAll();
			ps_directional_shadow_lightmap.SafeDisposeAll();


			Utilities.SafeDispose( ref ps_point_simple );
			Utilities.SafeDispose( ref cs_point_tile );

			Utilities.SafeDispose( ref vs_point_quad );
			Utilities.SafeDispose( ref gs_point_quad );
			Utilities.SafeDispose( ref ps_point_quad );

			Utilities.SafeDispose( ref ps_spot_simple );
			ps_spot_lightmap.SafeDisposeAll();
			ps_spot_shadow_lightmap.SafeDisposeAll();
			ps_spot_shadow.SafeDisposeAll();

			ps_environment.SafeDisposeAll();
		}
	}
}
