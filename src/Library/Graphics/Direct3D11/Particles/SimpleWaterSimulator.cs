/*
 * Exposes a texture-based water simulation as a graph operator. The constructor gets a shader
 * collection from the device's factory and creates one SimpleWaterSimulation, which lasts as long
 * as this object. Each call of This sets the size, resets if asked, runs the requested iterations
 * driven by the emitter texture, and returns the result texture. Dispose hands the shaders back to
 * the factory and disposes the simulation.
 */
using System;
using System.Runtime.InteropServices;

using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
	[ServiceImporter]
	[ComVisible(false)]
	public class SimpleWaterSimulator
		: IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		SimpleWaterSimulation builder;
		SimpleWaterSimulationShaders shaders;
		
		public SimpleWaterSimulator(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(()=> new SimpleWaterSimulationShaders(graphicsDevice), SchaderCollectionStorage.Default);
			builder = new SimpleWaterSimulation(this.graphicsDevice, shaders);
		}
		
		[Metadata("flt.library.graphics.direct3d11.buffer.simplewatersimulation",
			"WaterSimulation", "Direct3D11",
			SubCategory = "",
			Author= "daldetro",
			Help = "")]
		[Operator(false)]
		public Texture2dReadView This(
			[Default(1024)] int width,
			[Default(1024)] int height,
			[BoolBehaviour(BoolBehaviour.Bang)] bool reset,
			Texture2dReadView emitterTexture,
			[Default(1)] int iterationCount,
			float attack,
			float decay,
			float minimumLevel,
			float waterHeight
		)
		{
			// With no emitter, the size, reset and apply steps are all skipped, so the simulation
			// state stays as it was.
			if (emitterTexture == null)
				return null;
			
			// The size is set on every call and before the reset, so a reset works on the current
			// dimensions.
			builder.SetSize(new Size2(width,height));
			if (reset) builder.Reset(graphicsDevice.GraphicsContext);
			builder.Apply(graphicsDevice.GraphicsContext, emitterTexture, iterationCount, attack, decay, minimumLevel, waterHeight);
			return builder.Result;
		}
		
		public void Dispose()
		{
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
			builder.Dispose();
		}
	}
}
