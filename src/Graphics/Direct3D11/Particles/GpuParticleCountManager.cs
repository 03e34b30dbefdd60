/*
 * Keeps the particle count on the GPU, along with the indirect dispatch and draw arguments derived
 * from it; only GetEmitData copies any of it back to the CPU. The constructor runs a reset shader
 * once. After an emitter runs, one of the Handle methods delivers the new count and runs the
 * UpdateCounter shader, which writes emitBuffer (u0) and dispatchBuffer (u1). emitBuffer is then
 * copied into cbEmitBuffer, which Attach exposes as a constant buffer. DispatchAll,
 * DispatchEmitted, DrawPoints and GetDispatcherForEmitted consume argument blocks from
 * dispatchBuffer. ResetCounter and ResetFrame rerun small shaders on emitBuffer alone.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class GpuParticleCountManager : IParticleEmitterResultHandler, IParticleCountHandler, IDisposable
    {
        /// <summary>
        /// Byte offsets into dispatchBuffer: a uint counter at 0, three-uint dispatch arguments at
        /// 4 and at 16, and four-uint draw arguments at 28, so the buffer created in the
        /// constructor is 28 + 16 = 44 bytes.
        /// </summary>
        private const int CounterLocation = 0;
        private const int IndirectDispatchLocation = sizeof(int);
        private const int ThisFrameIndirectDispatchLocation = IndirectDispatchLocation + 3 * sizeof(int);
        private const int DrawLocation = ThisFrameIndirectDispatchLocation + 3 * sizeof(int);

        private CounterShaders counterShaders;

        /// <summary>
        /// Constant-buffer copy of emitBuffer, refreshed at the end of each Handle method; shaders
        /// reach it through Attach, and CopyEmitCount copies its first uint.
        /// </summary>
        private DefaultConstantBuffer cbEmitBuffer;

        private DynamicConstantBuffer cbParamsBuffer;
        /// <summary>
        /// CPU-side parameters; only the constructor and HandleStaticResult write them into
        /// cbParamsBuffer.
        /// </summary>
        private cbParams param;

        /// <summary>
        /// Single ParticleEmitData element written by the counter shaders through a UAV; a Direct3D
        /// 11 buffer bound as a constant buffer cannot also be a UAV, which is why it is copied
        /// into cbEmitBuffer.
        /// </summary>
        private WriteableStructuredBuffer emitBuffer;
        private StructuredBufferWriteView writeEmitBuffer;
        private StructuredBufferReadView readEmitBuffer;

        private WriteableRawBuffer dispatchBuffer;
        private RawBufferWriteView writeDispatchBuffer;

        private StagingBuffer readbackBuffer;

        /// <summary>
        /// Always false: this manager never reports itself as full.
        /// </summary>
        public bool IsFull { get { return false; } }

        /// <summary>
        /// Copies emitBuffer into the staging buffer and reads element 0 on the CPU.
        /// </summary>
        public ParticleEmitData GetEmitData(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.Copy(emitBuffer, readbackBuffer);
            return graphicsContext.ReadbackPipeline.ReadScalarDebug<ParticleEmitData>(readbackBuffer, 0);
        }

        /// <summary>
        /// Copies only bytes 0–3 of cbEmitBuffer, its first uint, into destinationBuffer at
        /// destinationOffset, so the emit count moves between GPU buffers without a CPU round trip.
        /// </summary>
        public void CopyEmitCount(Direct3D11GraphicsContext graphicsContext, Buffer destinationBuffer, int destinationOffset)
        {
            ((DeviceContext)graphicsContext).CopySubresourceRegion(cbEmitBuffer, 0, new ResourceRegion(0, 0, 0, sizeof(uint), 1, 1),
                                                  destinationBuffer, 0, destinationOffset);
        }
        
        public GpuParticleCountManager(Direct3D11GraphicsDevice graphicsDevice, CounterShaders counterShaders, int maxParticles)
        {
            this.counterShaders = counterShaders;

            cbEmitBuffer = graphicsDevice.ResourceFactory.CreateDefaultConstantBuffer<ParticleEmitData>();
            readbackBuffer = graphicsDevice.ResourceFactory.CreateStagingBuffer(cbEmitBuffer.Size);

            cbParamsBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbParams>();

            emitBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer<ParticleEmitData>(1);
            readEmitBuffer = emitBuffer.AcquireReadView();
            writeEmitBuffer = emitBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Default);

            // Shaders can read this raw buffer, it can serve as indirect arguments, and it is
            // written through a UAV; it holds the counter plus the three argument blocks.
            dispatchBuffer = graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(DrawLocation + 4 * sizeof(int), new RawBufferBinding(RawBufferReadFlags.ShaderView | RawBufferReadFlags.IndirectArgument,
                                                                                                                                           RawBufferWriteMode.UnorderedView), null);
            writeDispatchBuffer = dispatchBuffer.AcquireWriteView();

            // Initial reset: resetMaxParticles carries maxParticles to the shader. Only emitBuffer
            // is bound, so dispatchBuffer is not written here.
            var cs = this.counterShaders.Reset();
            param.lastEmitCount = 0;
            param.regionID = 0;
            param.requiredThreadGroup = 128;
            param.resetMaxParticles = (uint)maxParticles;
            param.startRegionOffset = 0;
            graphicsDevice.GraphicsContext.WriteConstantBuffer(cbParamsBuffer, ref param);
            graphicsDevice.GraphicsContext.SetComputeState(cs);
            graphicsDevice.GraphicsContext.ResourceBindings.AttachConstantBuffer(cbParamsBuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsDevice.GraphicsContext.ResourceBindings.AttachBufferWriteViewCompute(writeEmitBuffer, 0);
            graphicsDevice.GraphicsContext.DispatchX(1);
            // Unbinding u0 lets emitBuffer be used as a copy source and read elsewhere afterwards.
            graphicsDevice.GraphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
        }

        public void Attach(Direct3D11GraphicsContext graphicsContext)
        {
            // Binds the constant-buffer copy made by the last Handle call, not emitBuffer itself.
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbEmitBuffer, Consts.EmitDataSlot, ResourceBindingStageFlags.Compute);
        }

        public void DispatchAll(Direct3D11GraphicsContext context)
        {
            // Uses the three dispatch arguments at byte 4, as last written by the UpdateCounter
            // shader.
            context.DispatchIndirect(dispatchBuffer, IndirectDispatchLocation);
        }

        public void DispatchEmitted(Direct3D11GraphicsContext context)
        {
            // Uses the three dispatch arguments at byte 16, the same block that
            // GetDispatcherForEmitted wraps.
            context.DispatchIndirect(dispatchBuffer, ThisFrameIndirectDispatchLocation);
        }

        public void ResetCounter(Direct3D11GraphicsContext context)
        {
            // One thread group over emitBuffer at u0 only; neither cbParamsBuffer nor
            // dispatchBuffer is bound by this method.
            var cs = counterShaders.ResetCounter();
            context.SetComputeState(cs);
            context.ResourceBindings.AttachBufferWriteViewCompute(writeEmitBuffer, 0);
            context.DispatchX(1);
            context.ResourceBindings.DetachComputeResourceWriteView(0);
        }

        public void ResetFrame(Direct3D11GraphicsContext context)
        {
            // Same binding pattern as ResetCounter, with the ResetFrame shader.
            var cs = counterShaders.ResetFrame();
            context.SetComputeState(cs);
            context.ResourceBindings.AttachBufferWriteViewCompute(writeEmitBuffer, 0);
            context.DispatchX(1);
            context.ResourceBindings.DetachComputeResourceWriteView(0);
        }

        public void Dispose()
        {
            cbEmitBuffer.Dispose();
            readbackBuffer.Dispose();
            cbParamsBuffer.Dispose();
            emitBuffer.Dispose();
            readEmitBuffer.Dispose();
            writeEmitBuffer.Dispose();
            dispatchBuffer.Dispose();
            writeDispatchBuffer.Dispose();
        }

        /// <summary>
        /// An emitter that did not run leaves the count and the arguments untouched.
        /// </summary>
        public void HandleDidNotRun(Direct3D11GraphicsContext context)
        {
        }

        /// <summary>
        /// For counts known on the CPU: elementCount travels in lastEmitCount with
        /// resetMaxParticles 0, and the variant passed false is selected. For example, an emitter
        /// that wrote 500 particles gives lastEmitCount 500. The final copy refreshes cbEmitBuffer
        /// for later passes.
        /// </summary>
        public void HandleStaticResult(Direct3D11GraphicsContext context, uint elementCount)
        {
            var cs = counterShaders.UpdateCounter(false);
            param.lastEmitCount = elementCount;
            param.regionID = 0;
            param.requiredThreadGroup = 128;
            param.resetMaxParticles = 0;
            param.startRegionOffset = 0;
            context.WriteConstantBuffer(cbParamsBuffer, ref param);
            context.SetComputeState(cs);
            context.ResourceBindings.AttachConstantBuffer(cbParamsBuffer, 0, ResourceBindingStageFlags.Compute);
            context.ResourceBindings.AttachBufferWriteViewCompute(writeEmitBuffer, 0);
            context.ResourceBindings.AttachBufferWriteViewCompute(writeDispatchBuffer, 1);
            context.DispatchX(1);
            context.ResourceBindings.DetachComputeResourceWriteView(0);
            context.ResourceBindings.DetachComputeResourceWriteView(1);
            ((DeviceContext)context).CopyResource(emitBuffer, cbEmitBuffer);
        }

        /// <summary>
        /// For counts held in a UAV's hidden counter: CopyStructureCount writes that counter as a
        /// uint at CounterLocation (byte 0) of dispatchBuffer. It must come before the dispatch so
        /// UpdateCounter(true) runs after this emitter's count is in place.
        /// </summary>
        public void HandleUavResult(Direct3D11GraphicsContext context, StructuredBufferWriteView writeView)
        {
            var devCon = (DeviceContext)context;
            context.CopyStructureCount(writeView, dispatchBuffer, 0);
            var cs = counterShaders.UpdateCounter(true);
            context.SetComputeState(cs);
            context.ResourceBindings.AttachConstantBuffer(cbParamsBuffer, 0, ResourceBindingStageFlags.Compute);
            context.ResourceBindings.AttachBufferWriteViewCompute(writeEmitBuffer, 0);
            context.ResourceBindings.AttachBufferWriteViewCompute(writeDispatchBuffer, 1);
            context.DispatchX(1);
            context.ResourceBindings.DetachComputeResourceWriteView(0);
            context.ResourceBindings.DetachComputeResourceWriteView(1);
            devCon.CopyResource(emitBuffer, cbEmitBuffer);
        }

        /// <summary>
        /// Like HandleUavResult, but the count is a uint inside another buffer. The region spans x
        /// from offset to offset + 4 with unit height and depth, and lands at byte 0. For a result
        /// that names offset 4, bytes 4–7 become the counter.
        /// </summary>
        public void HandleBuffer(Direct3D11GraphicsContext context, Buffer buffer, int offset)
        {
            var devCon = (DeviceContext)context;
            var region = new ResourceRegion(offset, 0, 0, offset + sizeof(uint), 1, 1);
            devCon.CopySubresourceRegion(buffer, 0, region, dispatchBuffer, 0, 0, 0, 0);
            var cs = counterShaders.UpdateCounter(true);
            context.SetComputeState(cs);
            context.ResourceBindings.AttachConstantBuffer(cbParamsBuffer, 0, ResourceBindingStageFlags.Compute);
            context.ResourceBindings.AttachBufferWriteViewCompute(writeEmitBuffer, 0);
            context.ResourceBindings.AttachBufferWriteViewCompute(writeDispatchBuffer, 1);
            context.DispatchX(1);
            context.ResourceBindings.DetachComputeResourceWriteView(0);
            context.ResourceBindings.DetachComputeResourceWriteView(1);
            devCon.CopyResource(emitBuffer, cbEmitBuffer);
        }

        public void DrawPoints(Direct3D11GraphicsContext graphicsContext)
        {
            // Draw arguments at byte 28: the four uints that DrawInstancedIndirect reads.
            graphicsContext.DrawInstancedIndirect(dispatchBuffer, DrawLocation);
        }

        public void DrawGeometry(Direct3D11GraphicsContext graphicsContext, Geometry geometry)
        {
        }

        public Dispatcher GetDispatcherForEmitted()
        {
            // Wraps the dispatch arguments at byte 16 for callers that issue the dispatch
            // themselves.
            return new Dispatcher(dispatchBuffer, ThisFrameIndirectDispatchLocation);
        }

        #region Structs

        /// <summary>
        /// Field order is the layout written to cbParamsBuffer: five uints, 20 bytes.
        /// </summary>
        private struct cbParams
        {
            public uint resetMaxParticles;
            public uint lastEmitCount;
            public uint requiredThreadGroup;
            public uint regionID;
            public uint startRegionOffset;
        }

        #endregion
    }

    public static class ParticleAttributeExtensions
    {
        /// <summary>
        /// An empty flagToCheck counts as contained; otherwise Enum.HasFlag requires every bit of
        /// flagToCheck to be set in flagList.
        /// </summary>
        public static bool ContainsFlags(this ParticleAttribute flagList, ParticleAttribute flagToCheck)
        {
            if (flagToCheck == 0)
                return true;

            return flagList.HasFlag(flagToCheck);
        }
    }
}
