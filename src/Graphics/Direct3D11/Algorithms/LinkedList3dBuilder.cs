/*
 * Builds a per-cell linked list over a cubic 3D grid on the GPU. One compute dispatch reads point
 * positions and writes a link buffer and an offset buffer, each holding cellCount³ eight-byte
 * elements. The constructor allocates both buffers and both constant buffers once. Apply fills the
 * constants, resets the offset buffer, binds everything to the compute stage, dispatches and
 * unbinds. Later passes consume the result through LinkBuffer and OffsetBuffer.
 */
using SharpDX;
using System;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Runtime.InteropServices;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ComVisible(false)]
    public class LinkedList3dBuilder : IDisposable
    {
        private LinkedListShaders shaders;
		private int cellCount;

        private StructuredBufferWriteView linkWriteBuffer;
        private StructuredBufferWriteView offsetWriteBuffer;

        private StructuredBufferReadView linkReadBuffer;
        public StructuredBufferReadView LinkBuffer { get { return linkReadBuffer; } }

        private StructuredBufferReadView offsetReadBuffer;
        public StructuredBufferReadView OffsetBuffer { get { return offsetReadBuffer; } }

        private DefaultConstantBuffer countBuffer;

        public int CellCount
        {
            get { return cellCount; }
        }

        /// <summary>
        /// Layout of the compute shader's constant buffer 0: the transposed transform and the
        /// number of cells per side of the grid.
        /// </summary>
        private struct cbData
        {
            public Matrix Transform;
            public int GridCellSize;
        }

        private DynamicConstantBuffer dataBuffer;

        public LinkedList3dBuilder(Direct3D11GraphicsDevice graphicsDevice, LinkedListShaders shaders, int cellCount)
        {
            // The grid is cubic, so cellCount 32 gives 32*32*32 = 32768 cells; the int product
            // overflows above 1290 cells per side.
            int numCell = cellCount * cellCount * cellCount;

            this.cellCount = cellCount;
            this.shaders = shaders;

            // Sixteen bytes is the smallest size of a Direct3D 11 constant buffer; only the
            // element count is written into it.
            this.countBuffer = graphicsDevice.ResourceFactory.CreateDefaultConstantBuffer(16);
            this.dataBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();

            // Only the views are kept; the buffer wrapper is disposed when the using block ends.
            // The link buffer's write view is created with a counter.
            using (var linkRenderTarget = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(numCell, 8))
            {
                this.linkWriteBuffer = linkRenderTarget.AcquireWriteView(StructuredBufferWriteViewOption.Counter);
                this.linkReadBuffer = linkRenderTarget.AcquireReadView();
            }

            // Same element count and 8-byte stride as the link buffer, but its write view has no
            // counter.
            using (var offsetRenderBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(numCell, 8))
            {
                this.offsetWriteBuffer = offsetRenderBuffer.AcquireWriteView();
                this.offsetReadBuffer = offsetRenderBuffer.AcquireReadView();
            }
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, StructuredBufferReadView positionBuffer, Matrix transform, int elementCount)
        {
            // SharpDX matrices are row-major while HLSL constant buffers default to column-major
            // packing, hence the transpose before upload.
            var data = new cbData { Transform = Matrix.Transpose(transform), GridCellSize = this.cellCount};

            graphicsContext.WriteConstantBuffer(countBuffer, elementCount);
            graphicsContext.WriteConstantBuffer(dataBuffer, ref data);
            // Every offset entry is reset to -1 on each call, so no value from a previous build
            // remains in cells that receive no point this time.
            graphicsContext.ClearWriteView(offsetWriteBuffer, -1);
            
            graphicsContext.ResourceBindings
                .AttachConstantBuffer(dataBuffer, 0, ResourceBindingStageFlags.Compute)
                .AttachConstantBuffer(countBuffer, 1, ResourceBindingStageFlags.Compute);

            // Positions go to read slot 0, the link buffer to write slot 0 and the offset buffer
            // to write slot 1; these must match the compute shader's registers.
            graphicsContext.ResourceBindings
                .AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Compute)
                .AttachBufferWriteViewCompute(linkWriteBuffer, 0, 0)
                .AttachBufferWriteViewCompute(offsetWriteBuffer, 1, 0);

            graphicsContext.SetComputeState(shaders.Structured());

            const int BlockSize = 128;
            // Dispatches along X only, 128 threads per group, sized from elementCount.
            graphicsContext.DispatchX(elementCount, BlockSize);

            // Unbinding the write views lets LinkBuffer and OffsetBuffer be bound as read views by
            // later passes, since Direct3D 11 does not bind one resource for reading and writing
            // at once.
            graphicsContext.ResourceBindings
                .DetachResourceReadView(0, ResourceBindingStageFlags.Compute)
                .DetachWriteViewCompute(0)
                .DetachWriteViewCompute(1);

        }


        /// <summary>
        /// Releases both view pairs and both constant buffers; the shaders object comes from the
        /// caller and is not disposed here.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref this.linkWriteBuffer);
            Utilities.SafeDispose(ref this.linkReadBuffer);

            Utilities.SafeDispose(ref this.offsetWriteBuffer);
            Utilities.SafeDispose(ref this.offsetReadBuffer);

            Utilities.SafeDispose(ref this.countBuffer);
            Utilities.SafeDispose(ref this.dataBuffer);
        }
    } 
}
