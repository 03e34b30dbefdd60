/*
 * Dispatches one compute shader over several structured input buffers into a single output buffer
 * sized from them. The constructor builds a binding table of input read entries, one write entry
 * and two constant buffers: one for a payload of type T and one for element counts. Prepare must
 * come before Apply: it records the counts, derives spreadMax and resizes the output. Apply then
 * uploads constants, attaches the table, dispatches over spreadMax elements and detaches.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;


namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	[ComVisible(false)]
	public class SingleOutputProcessor <T> : IDisposable where T : struct
	{
		private Direct3D11GraphicsDevice graphicsDevice;

		private SingleBufferProcessorOptions options;

		private DynamicConstantBuffer dataBuffer;

		private DynamicConstantBuffer countBuffer;

		private ReadWriteStructuredBuffer outputBuffer;

		private ResourceBindingTable resourceTable;

		/// <summary>
		/// Index 0 holds spreadMax; indices 1 to InputCount hold each input's element count.
		/// </summary>
		private int[] countData;

		private int spreadMax;


		public T Data;
		public ref ResourceBindingTable ResourceTable { get { return ref resourceTable; } }

		
		public ReadWriteStructuredBuffer Result { get { return outputBuffer; } }




		public SingleOutputProcessor(Direct3D11GraphicsDevice graphicsDevice,
			SingleBufferProcessorOptions options,
			Action <ResourceBindingTableBuilder> additionalBindingsAction = null)
		{
			this.graphicsDevice = graphicsDevice;
			this.options = options;
			this.dataBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<T>();
			// Four bytes for spreadMax plus four per input, matching countData: InputCount 2 gives
			// 12 bytes and three ints.
			this.countBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer(4 + options.InputCount * 4);
			this.countData = new int[options.InputCount + 1];



			var bindings = new ResourceBindingTableBuilder();
			bindings.AddShaderResourcesEntry(0, options.InputCount, ResourceBindingStageFlags.Compute);
			bindings.AddComputeWriteEntry(0, 1);
			bindings.AddConstantBufferEntry(0, 2, ResourceBindingStageFlags.Compute);

			// Any extra entries are added after the three standard ones.
			if (additionalBindingsAction != null)
				additionalBindingsAction(bindings);

			this.resourceTable = bindings.Build();
			// dataBuffer goes to constant buffer slot 0 and countBuffer to slot 1.
			this.resourceTable.SetConstantBuffer(0, 0, this.dataBuffer.NativePointer);
			this.resourceTable.SetConstantBuffer(0, 1, this.countBuffer.NativePointer);
		}



		/// <summary>
		/// Counts are stored from index 1 to leave room for spreadMax, so inputs of 100 and 50
		/// elements give countData [spreadMax, 100, 50]. Passing more views than InputCount runs
		/// past countData and throws.
		/// </summary>
		public void Prepare(params StructuredBufferReadView[] readViews)
		{
			for (int i = 1; i < readViews.Length + 1; i++)
			{
				this.countData[i] = readViews[i - 1].ElementCount;
			}

			this.spreadMax = SpreadUtilities.SpreadMax(this.countData, 1, readViews.Length);

			this.countData[0] = this.spreadMax;



			// The output is reused while spreadMax stays the same and replaced when it changes;
			// the new write view is then set in the table.
			if (this.outputBuffer != null && this.outputBuffer.ReadView.ElementCount != this.spreadMax)
				Utilities.SafeDispose(ref this.outputBuffer);

			if (this.outputBuffer == null)
			{
				using (var buffer = this.graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(
					this.spreadMax, this.options.OutputStride))
				{
					this.outputBuffer = ReadWriteStructuredBuffer.FromBuffer(buffer, StructuredBufferWriteViewOption.Default);
				}

				this.resourceTable.SetWriteView(0, 0, this.outputBuffer.WriteView.View.NativePointer, 0);
			}
		}



		public void Apply(Direct3D11GraphicsContext graphicsContext)
		{
			// A single input uploads only spreadMax; several inputs upload the whole countData
			// array.
			if (this.options.InputCount > 1)
				graphicsContext.WriteConstantBuffer(this.countBuffer, this.countData);
			else
				graphicsContext.WriteConstantBuffer(this.countBuffer, this.spreadMax);


			if (!this.options.IgnoreData)
				graphicsContext.WriteConstantBuffer(this.dataBuffer, ref Data);
			


			graphicsContext.ResourceBindings.AttachTable(ref resourceTable);
			graphicsContext.SetComputeState(this.options.ComputeShader);
			graphicsContext.DispatchX(this.spreadMax, this.options.GroupSize);
			// Detaching right after the dispatch leaves no bindings for later passes.
			graphicsContext.ResourceBindings.DetachTable(ref resourceTable);
		}



		public void Dispose()
		{
			Utilities.SafeDispose(ref this.dataBuffer);
			Utilities.SafeDispose(ref this.countBuffer);
			Utilities.SafeDispose(ref this.outputBuffer);
		}
	}
}
