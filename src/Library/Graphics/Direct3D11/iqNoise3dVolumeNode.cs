/*
 * Produces a 3D noise volume texture through an iqNoiseVolume3d processor and its shader
 * collection, both created in the constructor. Apply writes the frequency, offset, reference
 * value, strength and mode into the processor. It then calls Set with the volume size and returns
 * the processor's Result view.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	[ComVisible(false)]
	public class iqNoise3dVolumeNode : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		iqNoiseVolume3d processor;
		iqNoiseVolumeShaders shaders;
		
		public iqNoise3dVolumeNode(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
			
			this.graphicsDevice = graphicsDevice;
			
			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<iqNoiseVolumeShaders>();
			processor = new iqNoiseVolume3d(this.graphicsDevice, shaders);
		}
		
		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.volumes.iqnoise3d", "iqNoise3d", "Direct3D11", SubCategory = "Volume", Author = "daldetro", Help = "")]
		public Texture3dReadView Apply(
			[Default(64)] int width,
			[Default(64)] int height, 
			[Default(64)] int depth,
			VolumeNoiseMode mode,
			[Default(5.0f)] Vector3 frequency,
			Vector3 offset,
			[Default(1.0f)] float strength,
			float referenceValue)
		{
			this.processor.Data.frequency = frequency;
			this.processor.Data.offset = offset;
			this.processor.Data.referenceValue = referenceValue;
			this.processor.Data.strength = strength;
			this.processor.Mode = mode;
			
			// The size goes in as an Int3, 64×64×64 by default, after all the parameters have been
			// written.
			this.processor.Set(new Int3(width, height, depth));
			
			return this.processor.Result;
		}

		public void Dispose()
		{
			// The processor was built with this shader collection, so it is disposed before the
			// collection is released back to the factory.
			Utilities.SafeDispose(ref processor);
			this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
		}
	}
}
