/*
 * Runs the Multiply shader of SimpleFloatOpsShaders over two structured buffers through a
 * SingleOutputProcessor, using 128-thread groups and one float per output element. Apply sizes the
 * output at once but queues the dispatch on the device command encoder, so Result is filled only
 * once that command runs.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;


namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	[ComVisible(false)]
	public class MultiplyFloatOperations : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;

		private SimpleFloatOpsShaders shaders;

		private SingleOutputProcessor<int> processor;


		public ReadWriteStructuredBuffer Result { get { return processor.Result; } }


		
		public MultiplyFloatOperations(Direct3D11GraphicsDevice graphicsDevice, SimpleFloatOpsShaders shaders)
		{
			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;

			// IgnoreData means the int Data payload is never uploaded.
			this.processor = new SingleOutputProcessor<int>(this.graphicsDevice, new SingleBufferProcessorOptions
			{
				ComputeShader = this.shaders.Multiply,
				GroupSize = 128,
				OutputStride = SharpDX.Utilities.SizeOf<float>(),
				InputCount = 2,
				IgnoreData = true
			});
		}



		public void Apply(StructuredBufferReadView readView1, StructuredBufferReadView readView2)
		{
			this.processor.Prepare(readView1, readView2);

			this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Multiply float buffer", this.processor.Apply);
		}		



		public void Dispose()
		{
			Utilities.SafeDispose(ref this.processor);
		}
	}
}
