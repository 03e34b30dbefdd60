/*
 * Same pipeline as iqNoiseProcessor2d, but with the 3D noise shader and three-component frequency
 * and offset.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;


namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	[ComVisible(false)]
	public class iqNoiseProcessor3d : IDisposable
	{
		/// <summary>
		/// The dummy float pads frequency to 16 bytes so offset starts a new 16-byte register, as
		/// HLSL packing does for a float3 that would otherwise cross a register boundary. power
		/// then fills the rest of offset's register.
		/// </summary>
		public struct cbData
		{
			public Vector3 frequency;
			private float dummy;

			public Vector3 offset;
			public float power;
			public float strength;
			public float valueOffset;
			public float minValue;
			public float maxValue;
		}



		/// <summary>
		/// Write-only; it is uploaded by the queued Apply, so the value present when that command
		/// runs is the one used.
		/// </summary>
		public cbData Data { set { processor.Data = value; } }

		private Direct3D11GraphicsDevice graphicsDevice;

		private iqNoiseBufferShaders shaders;
		
		private SingleOutputProcessor<cbData> processor;


		public ReadWriteStructuredBuffer Result { get { return processor.Result; } }


		public iqNoiseProcessor3d(Direct3D11GraphicsDevice graphicsDevice, iqNoiseBufferShaders shaders)
		{
			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;

			this.processor = new SingleOutputProcessor<cbData>(this.graphicsDevice, new SingleBufferProcessorOptions
			{
				ComputeShader = this.shaders.CS3D,
				GroupSize = 128,
				OutputStride = SharpDX.Utilities.SizeOf<float>(),
				InputCount = 1
			});
		}



		public void Apply(StructuredBufferReadView readView)
		{
			this.processor.Prepare(readView);

			this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("iq Noise Buffer 3d", this.processor.Apply);
		}



		public void Dispose()
		{
			Utilities.SafeDispose(ref this.processor);
		}
	}
}
