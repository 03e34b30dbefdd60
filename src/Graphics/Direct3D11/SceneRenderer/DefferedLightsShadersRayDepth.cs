/*
 * Builds full-screen pipelines for volumetric directional lighting, choosing a pixel shader by ray
 * step count from two variant arrays compiled from the same effect entry point, one of them with
 * the density volume macro turned on. The constructor gets the full-screen triangle collection
 * from the device's shader collection factory, and Dispose hands it back and disposes both arrays.
 * Every pipeline Directional returns pairs the triangle's position/UV vertex shader with one pixel
 * variant.
 */
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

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
	using Core.Graphics.Lights;

	[ShaderCollection( "Deffered : directional lights volumetrics", SchaderCollectionStorage.PreferShared )]
	[ComVisible(false)]
	public class DefferedLightsShadersRayDepth : IDisposable
	{
		/// <summary>
		/// The enum values are the NB_STEPS macro values, not array indices; Directional maps them
		/// to positions 0 to 5.
		/// </summary>
		public enum StepCount
		{
			_16 = 16,
			_32 = 32,
			_64 = 64,
			_96 = 96,
			_128 = 128,
			_256 = 256
		}

		const string baseEffectPath = @"/fx/scene/postprocessing/lights/";

		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;


		/// <summary>
		/// The enum macro range compiles one variant for each StepCount value, giving six entries
		/// in the order that the switch in Directional indexes.
		/// </summary>
		[ShaderDescriptor( baseEffectPath + "DirectionaLight_Volumetric_RayDepth.fx", "PS", ShaderByteCodeType.PixelShader )]
		[ShaderEnumMacroRange("NB_STEPS", typeof( StepCount ))]
		protected PixelShaderResource[] ps_directional;

		[ShaderDescriptor( baseEffectPath + "DirectionaLight_Volumetric_RayDepth.fx", "PS", ShaderByteCodeType.PixelShader )]
		[ShaderMacro("ENABLE_DENSITY_VOLUME", "1")]
		[ShaderEnumMacroRange("NB_STEPS", typeof( StepCount ))]
		protected PixelShaderResource[] ps_directional_densityvolume;


		public DefferedLightsShadersRayDepth(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			// The triangle collection belongs to the factory, so Dispose gives it back through
			// Release instead of disposing it.
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}

		public PipelineState Directional( bool enableDensityVolume, StepCount stepCount )
		{
			// An undefined StepCount falls through the switch with index still 0, so it quietly
			// uses the 16-step variant.
			int index = 0;
			switch ( stepCount ) {
				case StepCount._16:  index = 0; break;
				case StepCount._32:  index = 1; break;
				case StepCount._64:  index = 2; break;
				case StepCount._96:  index = 3; break;
				case StepCount._128: index = 4; break;
				case StepCount._256: index = 5; break;
			}
			// Both arrays share the same step layout, so one index serves whichever array is
			// chosen.
			if ( enableDensityVolume )
				return PipelineState.VSPS( triShaders.VS_FullScreenTriangle_Position_UV, ps_directional_densityvolume[index] );
			return PipelineState.VSPS( triShaders.VS_FullScreenTriangle_Position_UV, ps_directional[index] );
		}


		public void Dispose()
		{
			// This Release matches the CreateShaderCollection call in the constructor.
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);

			ps_directional.SafeDisposeAll();
			ps_directional_densityvolume.SafeDisposeAll();
		}
	}
}
