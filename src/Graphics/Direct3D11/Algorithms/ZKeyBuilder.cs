/*
 * Fills a key-value buffer with sort keys computed from positions under a camera transform, ready
 * for a GPU sort. Both entry points first fill the whole destination buffer with a value chosen by
 * sort direction, then run the build shader over the positions. BuildTable takes the element count
 * from the CPU. PrepareIndirect instead relies on caller callbacks that copy a GPU-side count into
 * the data constant buffer and dispatch the build.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	public class ZKeyBuilder : IDisposable
	{
		private readonly ZKeyBuildShaders buildShaders;
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		DynamicConstantBuffer cbufferMatrix;
		DefaultConstantBuffer cbufferData;

		public ZKeyBuilder(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			// Created with default storage, and handed back to the factory in Dispose rather than
			// disposed directly.
			this.buildShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ZKeyBuildShaders>(SchaderCollectionStorage.Default);
			this.cbufferMatrix = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
			this.cbufferData = graphicsDevice.ResourceFactory.CreateDefaultConstantBuffer<data>();
		}

		public void BuildTable(Direct3D11GraphicsContext graphicsContext, StructuredBufferReadView positionBuffer, Matrix cameraTransform, StructuredBufferWriteView kvpWriteView, int elementCount, bool lowerThan)
		{
			graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferData, 1, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferMatrix, 0, ResourceBindingStageFlags.Compute);
			// MaxElementCount is the capacity of the destination view, so the fill pass covers
			// every slot, including those past elementCount.
			var data = new data {
				ElementCount = (uint)elementCount,
				StartOffset = 0,
				MaxElementCount = (uint)kvpWriteView.ElementCount
			};
			// Matrix is a struct, so transposing here changes only this call's copy.
			cameraTransform.Transpose();
			graphicsContext.WriteConstantBuffer(cbufferMatrix, ref cameraTransform);
			graphicsContext.WriteConstantBuffer(cbufferData, ref data);

			// The fill shader depends on sort direction: MaxUint when lowerThan is true, Zero
			// otherwise. Slots the build pass does not write keep that fill value.
			if (lowerThan)
				graphicsContext.SetComputeState(buildShaders.MaxUint());
			else
				graphicsContext.SetComputeState(buildShaders.Zero());

			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(kvpWriteView, 0, 0);
			// Groups of 128 over the full capacity, followed by the build over elementCount.
			graphicsContext.DispatchX((int)data.MaxElementCount, 128);

			graphicsContext.SetComputeState(buildShaders.Build());
			graphicsContext.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Compute);
			graphicsContext.DispatchX((int)data.ElementCount, 128);
			graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);

		}

		public void PrepareIndirect(Direct3D11GraphicsContext graphicsContext, StructuredBufferReadView positionBuffer, Matrix cameraTransform, StructuredBufferWriteView kvpWriteView, bool lowerThan, Action<Direct3D11GraphicsContext, SharpDX.Direct3D11.Buffer> copyActiveCountAction, Action<Direct3D11GraphicsContext> dispatchActiveCountAction)
		{
			graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferData, 1, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferMatrix, 0, ResourceBindingStageFlags.Compute);
			// ElementCount starts at 0 because the real count is supplied on the GPU by
			// copyActiveCountAction.
			var data = new data {
				ElementCount = 0,
				StartOffset = 0,
				MaxElementCount = (uint)kvpWriteView.ElementCount
			};
			cameraTransform.Transpose();
			graphicsContext.WriteConstantBuffer(cbufferMatrix, ref cameraTransform);
			graphicsContext.WriteConstantBuffer(cbufferData, ref data);

			// Must come after the WriteConstantBuffer above, which would otherwise overwrite the
			// copied count in cbufferData.
			copyActiveCountAction(graphicsContext, this.cbufferData);

			if (lowerThan)
				graphicsContext.SetComputeState(buildShaders.MaxUint());
			else
				graphicsContext.SetComputeState(buildShaders.Zero());

			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(kvpWriteView, 0, 0);
			graphicsContext.DispatchX((int)data.MaxElementCount, 128);

			graphicsContext.SetComputeState(buildShaders.Build());
			graphicsContext.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Compute);
			// The caller's dispatch takes the place of BuildTable's fixed-count dispatch. The
			// position and key buffers are bound before it and unbound after it.
			dispatchActiveCountAction(graphicsContext);
			graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);

		}

		public void Dispose()
		{
			graphicsDevice.ShaderCollectionFactory.Release(buildShaders);
			Utilities.SafeDispose(ref cbufferMatrix);
			Utilities.SafeDispose(ref cbufferData);
		}

		struct data
		{
			public uint ElementCount;
			public uint StartOffset;
			public uint MaxElementCount;
		}
	}
}
