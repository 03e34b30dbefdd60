/*
 * Sorts key-value pairs on the GPU with a bitonic sort laid out as a grid 512 entries wide. A
 * caller writes the pairs into the first pair buffer through WriteKeyBuffer. Sort first orders
 * each 512-wide row, then, for every larger level, transposes between the two pair buffers and
 * sorts again, twice. A final pass builds a 4-byte-per-entry table from the sorted pairs, exposed
 * as SortedIndexBuffer.
 */
using System;
using SharpDX;
using SharpDX.DXGI;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{

	public class SortKeyValuePair : IDisposable
	{
		private readonly SortShaders sortShaders;
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// pgrid0 holds the caller's pairs and the final sorted result; pgrid1 receives the
		/// transposed copy. Both use 8-byte entries.
		/// </summary>
		StructuredBufferReadView pgrid0ReadView;
		StructuredBufferReadView pgrid1ReadView;
		StructuredBufferWriteView pgrid0WriteView;
		StructuredBufferWriteView pgrid1WriteView;
		StructuredBufferReadView indexTableReadView;
		StructuredBufferWriteView indexTableWriteView;
		DynamicConstantBuffer cbuffer;
		int maxElements;

		public StructuredBufferReadView SortedIndexBuffer { get { return indexTableReadView; } }
		public StructuredBufferWriteView WriteKeyBuffer { get { return pgrid0WriteView; } }

		public SortKeyValuePair(Direct3D11GraphicsDevice graphicsDevice, SortShaders sortShaders, int maxElements)
		{
			this.graphicsDevice = graphicsDevice;
			this.maxElements = maxElements;
			this.sortShaders = sortShaders;
			this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
			using (var pgrid0Buffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(maxElements, 8)) {
				this.pgrid0ReadView = pgrid0Buffer.AcquireReadView();
				this.pgrid0WriteView = pgrid0Buffer.AcquireWriteView(StructuredBufferWriteViewOption.Default);
			}
			using (var pgrid1Buffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(maxElements, 8)) {
				this.pgrid1ReadView = pgrid1Buffer.AcquireReadView();
				this.pgrid1WriteView = pgrid1Buffer.AcquireWriteView(StructuredBufferWriteViewOption.Default);
			}
			// Four bytes per entry, filled by the extraction pass at the end of Sort.
			using (var indexTableBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(maxElements, 4)) {
				this.indexTableReadView = indexTableBuffer.AcquireReadView();
				this.indexTableWriteView = indexTableBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Default);
			}
		}

		public void Sort(Direct3D11GraphicsContext graphicsContext, int elementCount, bool lowerThan)

		{
			graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

			var sortShader = sortShaders.Sort(lowerThan);
			var transposeShader = sortShaders.Transpose();
			data data = new data();
			uint NUM_PARTS = 512;
			uint NUM_ELEMS = (uint)elementCount;
			uint WIDTH = NUM_PARTS;
			// Grid shape is rows of 512 and HEIGHT rows. For 65536 elements, HEIGHT is 128,
			// tgSortX0 is 128, tgSortX1 is 32 and tgSortY1 is 8. The divisions truncate, so every
			// count works in whole rows and whole 16-wide blocks.
			uint HEIGHT = NUM_ELEMS / NUM_PARTS;
			uint TX_BITONIC_BLOCKSIZE = 16;
			int tgSortX0 = (int)(NUM_ELEMS / NUM_PARTS);
			int tgSortX1 = (int)(WIDTH / TX_BITONIC_BLOCKSIZE);
			int tgSortY1 = (int)(HEIGHT / TX_BITONIC_BLOCKSIZE);

			// Sort the data
			// First sort the rows for the levels <= to the block size
			graphicsContext.SetComputeState(sortShader);
			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(pgrid0WriteView, 0, 0);

			// Row phase: levels 2, 4, ..., 512, with one dispatch of tgSortX0 groups on pgrid0 for
			// each level.
			for (uint level = 2; level <= NUM_PARTS; level = level << 1) {
				data.level = level;
				data.levelmask = level;
				data.width = HEIGHT;
				data.height = WIDTH;
				graphicsContext.WriteConstantBuffer(cbuffer, ref data);

				graphicsContext.DispatchX(tgSortX0);
			}
			// Then sort the rows and columns for the levels > than the block size
			// Transpose
			// Sort the transposed column data
			// Transpose
			for (uint level = (NUM_PARTS << 1); level <= NUM_ELEMS; level = level << 1) {
				graphicsContext.SetComputeState(transposeShader);
				{
					data.level = (level / NUM_PARTS);
					data.levelmask = ((level & ~NUM_ELEMS) / NUM_PARTS);
					data.width = WIDTH;
					data.height = HEIGHT;
					graphicsContext.WriteConstantBuffer(cbuffer, ref data);
				}
				// The transpose writes into pgrid1. The sort dispatched next works on whatever is
				// bound at write slot 0, so it sorts the transposed data in pgrid1 using the
				// constants written just above.
				graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(pgrid1WriteView, 0, 0);
				graphicsContext.ResourceBindings.AttachBufferReadView(pgrid0ReadView, 0, ResourceBindingStageFlags.Compute);
				graphicsContext.DispatchXY(new Size2(tgSortX1, tgSortY1));

				// then sort

				graphicsContext.SetComputeState(sortShader);
				graphicsContext.DispatchX(tgSortX0);

				// pgrid0's read view is unbound before pgrid0 is bound for writing again below.
				graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);

				// reverse transpose

				graphicsContext.SetComputeState(transposeShader);
				{
					// These constants also drive the sort that follows the reverse transpose, with
					// level 512 and the full level as the mask.
					data.level = NUM_PARTS;
					data.levelmask = level;
					data.width = HEIGHT;
					data.height = WIDTH;
					graphicsContext.WriteConstantBuffer(cbuffer, ref data);
				}

				graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(pgrid0WriteView, 0, 0);
				graphicsContext.ResourceBindings.AttachBufferReadView(pgrid1ReadView, 0, ResourceBindingStageFlags.Compute);
				// The dispatch dimensions are swapped because the input now has the transposed
				// shape.
				graphicsContext.DispatchXY(new Size2(tgSortY1, tgSortX1));

				// then sort

				graphicsContext.SetComputeState(sortShader);
				graphicsContext.DispatchX(tgSortX0);

				graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
			}

			graphicsContext.SetComputeState(sortShaders.ExtractIndices());
			{
				// Only level changes, to the element count; the other fields keep the values from
				// the last pass.
				data.level = (uint)elementCount;
				graphicsContext.WriteConstantBuffer(cbuffer, ref data);
				graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(indexTableWriteView, 0, 0);
				graphicsContext.ResourceBindings.AttachBufferReadView(pgrid0ReadView, 0, ResourceBindingStageFlags.Compute);
				// Groups of 128, reading the sorted pairs from pgrid0.
				graphicsContext.DispatchX(elementCount, 128);
				graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
				graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
			}
		}

		public void Dispose()
		{
			Utilities.SafeDispose(ref pgrid0ReadView);
			Utilities.SafeDispose(ref pgrid1ReadView);
			Utilities.SafeDispose(ref pgrid0WriteView);
			Utilities.SafeDispose(ref pgrid1WriteView);
			Utilities.SafeDispose(ref indexTableReadView);
			Utilities.SafeDispose(ref indexTableWriteView);
			cbuffer.Dispose();
		}

		struct data
		{
			public uint level;
			public uint levelmask;
			public uint width;
			public uint height;
		}
	}
}
