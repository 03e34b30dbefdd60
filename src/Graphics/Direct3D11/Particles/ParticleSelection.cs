/*
 * Stores a GPU-built subset of particles as a list of indices plus a small argument buffer that
 * drives indirect dispatches and draws over that subset. Shaders append indices through the write
 * view bound by AttachForWrite; UpdateSelectionData then copies the write view's structure count
 * into the argument buffer and runs a one-group compute pass that turns it into dispatch and draw
 * arguments. After that, DispatchAll and DrawPoints use those arguments, and AttachForRead binds
 * the index list and counts for compute shaders.
 */
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ParticleSelection : IDisposable
    {
        /// <summary>
        /// Byte offsets into the 32-byte argument buffer: the count at 0, dispatch arguments (three
        /// ints, bytes 4 to 15) at 4, and instanced draw arguments (four ints, bytes 16 to 31) at
        /// 16, exactly filling it.
        /// </summary>
        private const int CountLocation = 0;
        private const int DispatchLocation = sizeof(int);
        private const int VertexDrawLocation = 4 * sizeof(int);

        private const int ArgumentBufferSize = sizeof(int) * 8;

        private readonly SelectionDispatchShaders dispatchShaders;

        private StructuredBufferWriteView writeIndexView;
        private StructuredBufferReadView readIndexView;

        private RawBufferReadView readCounterView;

        private WriteableRawBuffer rawCounterBuffer;

        private RawBufferWriteView writeCounterView;

        public StructuredBufferReadView ReadIndexView => readIndexView;

        public ParticleSelection(Direct3D11GraphicsDevice graphicsdevice,
            SelectionDispatchShaders dispatchShaders,
            int                      maxElementCount,
            bool                     preferCounter)
        {
            // One int index per element; only the views are kept once the buffer object is
            // disposed.
            using (var selectTarget = graphicsdevice.ResourceFactory.CreateWriteableStructuredBuffer<int>(maxElementCount))
            {
                readIndexView = selectTarget.AcquireReadView();

                writeIndexView = selectTarget.AcquireWriteView(preferCounter
                    ? StructuredBufferWriteViewOption.Counter
                    : StructuredBufferWriteViewOption.Default);
            }

            // Bound both as a shader view and as indirect arguments so the same buffer can be
            // written by the compute pass and read by indirect calls.
            rawCounterBuffer = graphicsdevice.ResourceFactory.CreateWriteableRawBuffer(ArgumentBufferSize,
                new RawBufferBinding(RawBufferReadFlags.ShaderView | RawBufferReadFlags.IndirectArgument, RawBufferWriteMode.UnorderedView), null);

            readCounterView = rawCounterBuffer.AcquireReadView();
            writeCounterView = rawCounterBuffer.AcquireWriteView();

            this.dispatchShaders = dispatchShaders;
        }

        public void DispatchAll(Direct3D11GraphicsContext graphicsContext)
        {
            // Gives correct sizes only after UpdateSelectionData has filled the arguments for the
            // current selection.
            graphicsContext.DispatchIndirect(rawCounterBuffer, DispatchLocation);
        }

        public void DrawPoints(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.DrawInstancedIndirect(rawCounterBuffer, VertexDrawLocation);
        }

        public void UpdateSelectionData(Direct3D11GraphicsContext graphicsContext)
        {
            // Writes the number of appended indices at byte 0, the CountLocation slot, where the
            // argument-building shader reads it.
            graphicsContext.CopyStructureCount(writeIndexView, rawCounterBuffer, 0);

            // transform initial counters into output argument
            graphicsContext.SetComputeState(dispatchShaders.BuildDispatchAguments);

            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(writeCounterView, 0);

            // A single thread group is enough since it only fills a few ints.
            graphicsContext.DispatchX(1, 1);

            // Frees the write slot so the buffer can then be read as indirect arguments.
            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
        }

        public void AttachForWrite(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(writeIndexView, Consts.SelectionBufferWriteSlot, 0);
        }

        public void DetahForWrite(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(Consts.SelectionBufferWriteSlot);
        }

        public void AttachForRead(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachBufferReadView(readIndexView, Consts.SelectionBufferReadSlot, ResourceBindingStageFlags.Compute);
            // The count view is bound too, so a shader can stop at the real number of selected
            // indices.
            graphicsContext.ResourceBindings.AttachBufferReadView(readCounterView, Consts.SelectionCountBufferReadSlot, ResourceBindingStageFlags.Compute);
        }

        public void DetachForRead(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.DetachResourceReadView(Consts.SelectionBufferReadSlot, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.DetachResourceReadView(Consts.SelectionCountBufferReadSlot, ResourceBindingStageFlags.Compute);
        }

        public void Dispose()
        {
            writeIndexView.Dispose();
            readIndexView.Dispose();

            readCounterView.Dispose();
            rawCounterBuffer.Dispose();
            writeCounterView.Dispose();
        }
    }
}
