/*
 * Builds a three-dimensional histogram pyramid on the GPU for a point set. Points are drawn into
 * the finest level of a cellCount³ count volume, and compute passes then reduce that volume level
 * by level. A second compute chain walks back down the levels to produce per-cell offsets, and a
 * final point draw writes entries into two structured buffers using those offsets. All passes run
 * inside Apply in a fixed order, and each pass reads what the one before it wrote. The constructor
 * allocates every volume, view and buffer once, for a fixed cellCount.
 */
using System;
using SharpDX;
using SharpDX.DXGI;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	public class HistoPyramid3dBuilder : IDisposable
	{
		/// <summary>
		/// Thread-group edge for the compute dispatches, so each group spans 4×4×4 = 64 cells.
		/// </summary>
		const int GroupSize = 4;
		HistoPyramidShaders shaders;
		int cellCount;
		public int CellCount { get { return cellCount; } }

		DynamicConstantBuffer dataBuffer;
		RenderTarget3d countVolume, offsetVolume;
		Texture3dRenderView CountTextureRenderView;
		FrameBufferView writeCountFrameBufffer;
		RenderState renderState;

		/// <summary>
		/// One view per mip level, so level i of a volume is reached as [i] in both its read and
		/// write arrays.
		/// </summary>
		Texture3dReadView[] OffsetTexturesMipReadViews;
		Texture3dReadView[] CountTexturesMipReadViews;
		Texture3dUnorderedView[] OffsetTexturesMipWriteViews;
		Texture3dUnorderedView[] CountTexturesMipWriteViews;

		StructuredBufferWriteView countWriteBuffer;
		StructuredBufferWriteView offsetWriteBuffer;
		StructuredBufferReadView countReadBuffer;
		StructuredBufferReadView offsetReadBuffer;

		public HistoPyramid3dBuilder(Direct3D11GraphicsDevice graphicsDevice, HistoPyramidShaders shaders, int cellCount)
		{
			// Capacity for one entry per cell; for cellCount 32 that is 32768 entries of 8 bytes
			// each.
			var maximumElements = cellCount * cellCount * cellCount;

			this.cellCount = cellCount;
			this.shaders = shaders;
			this.dataBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();

			this.countVolume = graphicsDevice.ResourceFactory.CreateVolumeRenderTargetWithMips(new Size2(cellCount, cellCount), cellCount, Format.R32_UInt, true);
			this.offsetVolume = graphicsDevice.ResourceFactory.CreateVolumeRenderTargetWithMips(new Size2(cellCount, cellCount), cellCount, Format.R32_UInt, true);
			this.CountTextureRenderView = countVolume.AcquireMipRenderView(0);
			this.OffsetTexturesMipReadViews = offsetVolume.GetIndividualMipReadViews();
			this.CountTexturesMipReadViews = countVolume.GetIndividualMipReadViews();
			this.OffsetTexturesMipWriteViews = offsetVolume.GetIndividualMipWriteViews();
			this.CountTexturesMipWriteViews = countVolume.GetIndividualMipWriteViews();

			// Only the views are kept. The count buffer's write view is created with a counter,
			// unlike the offset buffer's, and Apply clears it before each index pass.
			using (var outputWriteBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(maximumElements, 2 * 4)) {
				this.countWriteBuffer = outputWriteBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Counter);
				this.countReadBuffer = outputWriteBuffer.AcquireReadView();
			}
			using (var outputWriteBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(maximumElements, 2 * 4)) {
				this.offsetWriteBuffer = outputWriteBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Default);
				this.offsetReadBuffer = outputWriteBuffer.AcquireReadView();
			}

			this.writeCountFrameBufffer = new FrameBufferView(CountTextureRenderView);
			this.renderState = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.AddAll);
		}

		public void Apply(Direct3D11GraphicsContext graphicsContext, StructuredBufferReadView positionBuffer, Matrix transform, int elementCount)
		{
			// The transform is transposed for the shader's matrix layout, and GridCellSize carries
			// cellCount.
			var cbufferdata = new cbData { Transform = Matrix.Transpose(transform), GridCellSize = cellCount };
			// Level 0 is cleared first because the point pass only adds into it under the AddAll
			// state.
			graphicsContext.ClearRenderTarget(CountTextureRenderView, Color4.Black);
			graphicsContext.WriteConstantBuffer(dataBuffer, ref cbufferdata);
			graphicsContext.ResourceBindings.AttachConstantBuffer(dataBuffer, 0, ResourceBindingStageFlags.Vertex);

			graphicsContext.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Vertex);
			// Each point is drawn into count level 0. The frame buffer and state are popped right
			// after, so the later passes see the caller's bindings again.
			graphicsContext.PushFrameBuffer(writeCountFrameBufffer);
			graphicsContext.PushState(renderState);
			graphicsContext.SetPipelineState(shaders.RenderPointsPipeline());
			graphicsContext.DrawPoints(elementCount, 0);
			graphicsContext.PopFrameBuffer();
			graphicsContext.PopState();

			// mip tracks the edge length of the level being written. With cellCount 8, halving
			// once per level gives sizes 4, 2 and 1 for levels 1 to 3.
			int mip = cellCount;
			graphicsContext.SetComputeState(shaders.Count());
			for (int i = 1; i < CountTexturesMipReadViews.Length; i++) {
				mip /= 2;
				graphicsContext.ResourceBindings.AttachComputeTextureWriteView(CountTexturesMipWriteViews[i], 0);
				graphicsContext.ResourceBindings.AttachTextureReadView(CountTexturesMipReadViews[i - 1], 0, ResourceBindingStageFlags.Compute);
				graphicsContext.DispatchXYZ(new Int3(mip), new Int3(GroupSize));
			}
			// Walks back down the levels: imip runs from the second-coarsest level to 0 while mip
			// doubles. With cellCount 8 this writes offset levels 2, 1 and 0 at sizes 2, 4 and 8,
			// each reading its own counts and the coarser offsets already written.
			graphicsContext.SetComputeState(shaders.Offsets());
			for (int i = 1; i < CountTexturesMipReadViews.Length; i++) {
				mip *= 2;
				int imip = CountTexturesMipReadViews.Length - i - 1;
				graphicsContext.ResourceBindings.AttachComputeTextureWriteView(OffsetTexturesMipWriteViews[imip], 0);
				graphicsContext.ResourceBindings.AttachTextureReadView(CountTexturesMipReadViews[imip], 0, ResourceBindingStageFlags.Compute);
				graphicsContext.ResourceBindings.AttachTextureReadView(OffsetTexturesMipReadViews[imip + 1], 1, ResourceBindingStageFlags.Compute);
				graphicsContext.DispatchXYZ(new Int3(mip), new Int3(GroupSize));
			}
			// Resets the count buffer to 0 so that its contents start fresh on each Apply.
			graphicsContext.ClearWriteView(countWriteBuffer, 0);
			graphicsContext.ResourceBindings.AttachTextureReadView(OffsetTexturesMipReadViews[0], 1, ResourceBindingStageFlags.Pixel);
			graphicsContext.ResourceBindings.AttachBufferWriteViewToOutputMerger(countWriteBuffer, 0, 0);
			graphicsContext.ResourceBindings.AttachBufferWriteViewToOutputMerger(offsetWriteBuffer, 1, 0);

			// This second point draw reuses the position buffer and constant buffer still bound to
			// the vertex stage from the first draw, while offset level 0 is read by the pixel
			// stage.
			graphicsContext.SetPipelineState(shaders.WriteIndices());
			graphicsContext.DrawPoints(elementCount, 0);
			graphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Compute);

			// Reapplies the current frame buffer so the output merger matches it again after the
			// two structured buffers were attached there.
			graphicsContext.ApplyCurrentFrameBuffer();
		}

		public void Dispose()
		{
			Utilities.SafeDispose(ref dataBuffer);
			Utilities.SafeDispose(ref countVolume);
			Utilities.SafeDispose(ref offsetVolume);
			Utilities.SafeDispose(ref CountTextureRenderView);
			CountTexturesMipReadViews.SafeDisposeAll();
			OffsetTexturesMipReadViews.SafeDisposeAll();
			CountTexturesMipWriteViews.SafeDisposeAll();
			OffsetTexturesMipWriteViews.SafeDisposeAll();
		}

		/// <summary>
		/// Layout of vertex-stage constant buffer 0.
		/// </summary>
		private struct cbData
		{
			public Matrix Transform;
			public int GridCellSize;
		}

	}
}
