/*
 * Tracks particle counts on the CPU and mirrors them into a GPU constant buffer of
 * ParticleEmitData. Emitter results arrive through the Handle methods. Static counts are used
 * directly. UAV counters and counts held in buffers are first copied into a small raw buffer, then
 * into a staging buffer, and read back. Each count advances a ring-buffer offset modulo
 * MaxParticles, a total clamped to MaxParticles and a per-frame count, and the struct is then
 * rewritten to the constant buffer that Attach binds at EmitDataSlot. ResetFrame starts a new
 * frame at the current offset, ResetCounter clears everything, and the dispatch and draw methods
 * size their work from EmitCount or ThisFrameCount.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

// ReSharper disable once CheckNamespace
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    ///     Describes the emitter count
    /// </summary>
    public class CpuParticleCountManager : IParticleEmitterResultHandler, IParticleCountHandler, IDisposable
    {
        /// <summary>
        /// The reset and handle methods finish every change with UpdateInternal, so the constant
        /// buffer matches this struct.
        /// </summary>
        private ParticleEmitData currentEmitData;
        private DynamicConstantBuffer cbEmitBuffer;
        /// <summary>
        /// Four-int raw buffer that receives a structure count or a copied count before readback;
        /// only its first uint is read.
        /// </summary>
        private WriteableRawBuffer tempBuffer;
        /// <summary>
        /// CPU-readable copy of tempBuffer; mapping it makes the CPU wait until the GPU copy has
        /// finished.
        /// </summary>
        private StagingBuffer readbackBuffer;

        /// <summary>
        ///     The total number of particles emitted
        /// </summary>
        public int EmitCount { get { return (int)currentEmitData.EmitCount; } }

        /// <summary>
        ///     The number of particles emitted during the current frame
        /// </summary>
        public int ThisFrameCount { get { return (int)currentEmitData.ThisFrameCount; } }

        /// <summary>
        ///     Gets a value indicating whether this instance is full.
        ///     it returns true if EmitCount == MaxParticles
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is full; otherwise, <c>false</c>.
        /// </value>
        public bool IsFull
        {
            // HandleStaticResult clamps EmitCount to MaxParticles, so equality is the only full
            // state.
            get { return (int)currentEmitData.EmitCount == currentEmitData.MaxParticles; }
        }

        public ParticleEmitData GetEmitData(Direct3D11GraphicsContext graphicsContext) { return currentEmitData; }

        /// <summary>
        /// Copies bytes 0 to 4 of the emit constant buffer (the first uint of ParticleEmitData as
        /// last uploaded) into destinationBuffer at destinationOffset, entirely on the GPU with no
        /// readback.
        /// </summary>
        public void CopyEmitCount(Direct3D11GraphicsContext graphicsContext, Buffer destinationBuffer, int destinationOffset)
        {
            var deviceContext = (DeviceContext)graphicsContext;
            var region = new ResourceRegion(0, 0, 0, sizeof(uint), 1, 1);
            deviceContext.CopySubresourceRegion((Buffer)cbEmitBuffer, 0, region, destinationBuffer, 0, destinationOffset);
        }

        /// <summary>
        /// The constant buffer is not written here; it first receives the counters on ResetCounter,
        /// ResetFrame or a handled result.
        /// </summary>
        public CpuParticleCountManager(Direct3D11GraphicsDevice graphicsDevice, int maxParticles)
        {
            cbEmitBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<ParticleEmitData>();
            tempBuffer = graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(sizeof(int) * 4, new RawBufferBinding(RawBufferReadFlags.ShaderView, RawBufferWriteMode.Readonly));
            readbackBuffer = graphicsDevice.ResourceFactory.CreateStagingBuffer(sizeof(int) * 4);

            currentEmitData.MaxParticles = (uint)maxParticles;
            currentEmitData.EmitCount = 0;
            currentEmitData.EmitOffset = 0;
            currentEmitData.ThisFrameCount = 0;
            currentEmitData.ThisFrameStartOffset = 0;
        }

        public void Attach(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbEmitBuffer, Consts.EmitDataSlot);
        }

        /// <summary>
        /// Binds the emit data first, then runs one thread per live particle: 300 particles give 3
        /// groups of 128.
        /// </summary>
        public void DispatchAll(Direct3D11GraphicsContext context)
        {
            Attach(context);

            context.DispatchX((int)currentEmitData.EmitCount, 128);
        }

        /// <summary>
        /// Does not attach the constant buffer, so Attach or DispatchAll must have bound it
        /// already.
        /// </summary>
        public void DispatchEmitted(Direct3D11GraphicsContext context)
        {
            context.DispatchX((int)currentEmitData.ThisFrameCount, 128);
        }

        public void ResetCounter(Direct3D11GraphicsContext context)
        {
            currentEmitData.EmitCount = 0;
            currentEmitData.EmitOffset = 0;

            currentEmitData.ThisFrameCount = 0;
            currentEmitData.ThisFrameStartOffset = 0;
            UpdateInternal(context);
        }

        /// <summary>
        /// New particles this frame start where the ring stands: with EmitOffset 900,
        /// ThisFrameStartOffset becomes 900 and ThisFrameCount 0.
        /// </summary>
        public void ResetFrame(Direct3D11GraphicsContext context)
        {
            currentEmitData.ThisFrameCount = 0;
            currentEmitData.ThisFrameStartOffset = currentEmitData.EmitOffset;
            UpdateInternal(context);
        }

        void UpdateInternal(Direct3D11GraphicsContext context)
        {
            context.WriteConstantBuffer(cbEmitBuffer, ref currentEmitData);
        }

        public void Dispose()
        {
            cbEmitBuffer.Dispose();
            tempBuffer.Dispose();
            readbackBuffer.Dispose();
        }

        public void HandleDidNotRun(Direct3D11GraphicsContext context)
        {
            // nothing
        }

        /// <summary>
        /// With MaxParticles 1000, EmitOffset 900, EmitCount 950 and elementCount 200, the offset
        /// wraps to 1100 % 1000 = 100, EmitCount clamps to 1000, and ThisFrameCount grows by 200
        /// without any clamp.
        /// </summary>
        public void HandleStaticResult(Direct3D11GraphicsContext context, uint elementCount)
        {
            currentEmitData.EmitOffset += elementCount;
            // Ensure bounded updating in the Ring Buffer
            currentEmitData.EmitOffset = currentEmitData.EmitOffset % currentEmitData.MaxParticles;

            currentEmitData.EmitCount += elementCount;
            // Ensure we do not go beyond MaxParticles
            currentEmitData.EmitCount = Math.Min(currentEmitData.EmitCount, currentEmitData.MaxParticles);

            currentEmitData.ThisFrameCount += elementCount;
            UpdateInternal(context);
        }

        /// <summary>
        /// CopyStructureCount writes the view's hidden counter into tempBuffer at byte 0. It is
        /// then staged and read back, which stalls the CPU until the GPU has reached that point.
        /// </summary>
        public void HandleUavResult(Direct3D11GraphicsContext context, StructuredBufferWriteView writeView)
        {
            var deviceContext = (DeviceContext)context;

            context.CopyStructureCount(writeView, tempBuffer, 0);
            context.Copy(tempBuffer, readbackBuffer);
            using (var readStream = readbackBuffer.AcquireReadStream(deviceContext))
            {
                var elementCount = readStream.DataStream.Read<uint>();
                HandleStaticResult(context, elementCount);
            }
        }

        /// <summary>
        /// The region spans bytes offset to offset + 4, so a single uint at the given byte offset
        /// is copied to the start of tempBuffer before readback.
        /// </summary>
        public void HandleBuffer(Direct3D11GraphicsContext context, Buffer buffer, int offset)
        {
            var deviceContext = (DeviceContext)context;
            var region = new ResourceRegion(offset, 0, 0, offset + 4, 1, 1);
            deviceContext.CopySubresourceRegion(buffer, 0, region, (Buffer)tempBuffer, 0);
            context.Copy(tempBuffer, readbackBuffer);
            using (var readStream = readbackBuffer.AcquireReadStream(deviceContext))
            {
                var elementCount = readStream.DataStream.Read<uint>();
                HandleStaticResult(context, elementCount);
            }
        }

        /// <summary>
        /// Draws one point per live particle (EmitCount), not just this frame's.
        /// </summary>
        public void DrawPoints(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.DrawPoints(EmitCount);
        }

        public void DrawGeometry(Direct3D11GraphicsContext graphicsContext, Geometry geometry)
        {
            geometry.DrawInstanced(graphicsContext, EmitCount);
        }

        public Dispatcher GetDispatcherForEmitted()
        {
            // Same grouping as DispatchEmitted: ThisFrameCount divided by 128 and rounded up.
            return new Dispatcher(new Int3(MathUtils.iDivUp(ThisFrameCount, 128), 1, 1));
        }
    }
}
