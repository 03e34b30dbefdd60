/*
 * Runs an FFT-based ocean wave simulation as a graph operator that outputs a displacement texture
 * and a gradient texture on each call. The constructor gets a shader collection from the device's
 * factory, creates a 512x512 FFT processor and builds an OceanSimulator from the default values in
 * oceanParameter. Each call of This can rebuild the simulator with new parameters, then advances
 * it one step and returns its two textures. The shaders and the FFT processor are created once and
 * shared by every simulator rebuilt on reset. Dispose releases or disposes all three.
 */
using System;
using System.Runtime.InteropServices;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Multimedia;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
	[ServiceImporter]
	[ComVisible(false)]
	public class OceanFFTSimulator
		: IDisposable
	{
		/// <summary>
		/// Default simulation settings. This same instance is changed on reset and passed to each
		/// new OceanSimulator, so values set by one reset carry over to the next. This never
		/// changes dmap_dim.
		/// </summary>
		OceanParameter oceanParameter = new OceanParameter
		{
			choppy_scale = 1.3f,
			dmap_dim = 512,
			patch_length = 2000f,
			time_scale = .8f, 
			wave_amplitude = .35f,
			wind_dependency = 1.07f,
			wind_dir = new SharpDX.Vector2(.8f,.6f),
			wind_speed = 600
		};
		
		Direct3D11GraphicsDevice graphicsDevice;
		OceanSimulator builder;
		OceanSimulationShaders shaders;
		FFT512x512 fftProcessor;
		
		public OceanFFTSimulator(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(()=> new OceanSimulationShaders(graphicsDevice), SchaderCollectionStorage.Default);
			fftProcessor = new FFT512x512(graphicsDevice, 3);
			builder = new OceanSimulator(oceanParameter, graphicsDevice, shaders, fftProcessor);
		}
		
		public void Dispose()
		{
			// The shaders came from the factory, so they are handed back to it instead of being
			// disposed here.
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
			Utilities.SafeDispose(ref fftProcessor);
			Utilities.SafeDispose(ref builder);
		}
		
		[Metadata("flt.library.graphics.direct3d11.buffer.oceansimulator",
			"OceanSimulation", "Direct3D11",
			SubCategory = "",
			Author= "daldetro",
			Help = "")]
		[Operator(false)]
		public void This(
			out Texture2dReadView displacementTexture, 
			out Texture2dReadView gradientTexture,
			[BoolBehaviour(BoolBehaviour.Bang)] bool reset,
			Vector2 windDirection,
			float deltaTime = 0.01f,
			float choppyness = 1.3f,
			float gridScale = 1.0f,
			float choppynessScale = 1.3f,
			float waveAmplitude = .35f,
			float windDependency = 1.07f,
			float windSpeed = 600f,
			float patchLength = 2000f,
			bool enabled = true)
		{
			// The parameter arguments (choppynessScale, waveAmplitude, windDirection and so on)
			// take effect only on a reset. The old simulator is disposed first, and the new one
			// reuses the same shaders and FFT processor. deltaTime, choppyness and gridScale are
			// different: they are applied on every step.
			if (reset)
			{
				Utilities.SafeDispose(ref builder);
				oceanParameter.choppy_scale = choppynessScale;
				oceanParameter.patch_length = patchLength;
				oceanParameter.wave_amplitude = waveAmplitude;
				oceanParameter.wind_dependency = windDependency;
				oceanParameter.wind_dir = windDirection;
				oceanParameter.wind_speed = windSpeed;
				builder = new OceanSimulator(oceanParameter, graphicsDevice, shaders, fftProcessor);
			}
			
			// When the simulation is disabled, the textures from the last step are still returned,
			// unchanged.
			if (enabled)
				this.builder.Step(graphicsDevice.GraphicsContext, deltaTime, choppyness, gridScale);
			
			displacementTexture = builder.Displacement;
			gradientTexture = builder.Gradient;
		}
	}
}
