/*
 * Runs the 2D noise compute shader over one structured input buffer through a
 * SingleOutputProcessor, writing one float per element in 128-thread groups. Parameters set
 * through Data are uploaded because IgnoreData is left unset. Apply sizes the output now and
 * queues the dispatch on the command encoder.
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
	public class iqNoiseProcessor2d : IDisposable
	{
		public struct cbData
		{
			public Vector2 frequency;
			public Vector2 offset;
			public float power;
			public float strength;
			public float valueOffset;
			public float minValue;
			public float maxValue;
		}



		/// <summary>
		/// Write-only. The queued Apply reads processor.Data when it runs, so a value set after
		/// Apply but before execution still takes effect.
		/// </summary>
		public cbData Data { set { processor.Data = value; } }

		private Direct3D11GraphicsDevice graphicsDevice;

		private iqNoiseBufferShaders shaders;
		
		private SingleOutputProcessor<cbData> processor;


		public ReadWriteStructuredBuffer Result { get { return processor.Result; } }


		public iqNoiseProcessor2d(Direct3D11GraphicsDevice graphicsDevice, iqNoiseBufferShaders shaders)
		{
			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;

			this.processor = new SingleOutputProcessor<cbData>(this.graphicsDevice, new SingleBufferProcessorOptions
			{
				ComputeShader = this.shaders.CS2D,
				GroupSize = 128,
				OutputStride = SharpDX.Utilities.SizeOf<float>(),
				InputCount = 1
			});
		}



		public void Apply(StructuredBufferReadView readView)
		{
			this.processor.Prepare(readView);

			this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("iq Noise Buffer 2d", this.processor.Apply);
		}



		public void Dispose()
		{
			Utilities.SafeDispose(ref this.processor);
		}
	}
}
