/*
 * Emits particles from a GPU buffer of positions by running a compute shader that writes particle
 * attributes into the target the emitter context provides. Emit picks a shader variant from the
 * attributes that context's resource binder holds (initial position, color). It fills a constant
 * buffer with the transposed emitter transform and the element counts, binds positions at read
 * slot 0, a one-element velocity buffer at slot 1 and colors at slot 2, then dispatches in groups
 * of 128. The returned Static result carries the emitted count and the attribute set, so a result
 * handler can advance its counters.
 */
using System;
using SeldaVik.Core.Graphics;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    ///     Emits particles from a position buffer
    /// </summary>
    public class BufferPositionEmitter : IParticleEmitter, IDisposable
    {
        #region fields

        private Direct3D11GraphicsDevice graphicsDevice;

        private BufferEmitterShaders shaders;

        /// <summary>
        /// CPU copy of the constant-buffer contents; Emit rewrites its fields on each call before
        /// uploading it to cbuffer.
        /// </summary>
        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        /// <summary>
        ///     The position buffer to emit from. Required
        /// </summary>
        public StructuredBufferReadView EmitPositionBuffer;

        /// <summary>
        ///     Gets or sets the emit count. Set to null for using the full buffer size in one emit cycle. Default is null.
        /// </summary>
        /// <value>
        ///     The emit count.
        /// </value>
        public int? EmitCount;
        /// <summary>
        ///     Gets or sets the emit offset. Will be modulated by the buffer size. Used in conjunction with the EmitCount to emit a only certain amount of the buffer. Default is 0.
        /// </summary>
        /// <value>
        ///     The emit offset.
        /// </value>
        public int EmitOffset;

        /// <summary>
        ///     The (optional) stream of colors
        /// </summary>
        public StructuredBufferReadView EmitColorBuffer;

        /// <summary>
        ///     The emitter transform
        /// </summary>
        public Matrix EmitterTransform;
        /// <summary>
        /// One-element buffer holding Vector3.Zero, bound at read slot 1 as the velocity stream;
        /// Emit sets velocityCount to 1 to match it.
        /// </summary>
        private StructuredBufferReadView emitVelocityBuffer;
        /// <summary>
        /// One-element white buffer bound at slot 2 when EmitColorBuffer is null; colorCount is
        /// then 1 to match.
        /// </summary>
        private StructuredBufferReadView defaultEmitColorBuffer;

        #endregion

        public bool Enabled;

        public string Name { get { return "Position Buffer"; } }

        public BufferPositionEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            EmitterTransform = Matrix.Identity;
            Enabled = true;
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BufferEmitterShaders>();
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();

            // Only the read view is kept as a field; the using block disposes the buffer object
            // right after the view is acquired.
            using (var velocityVertexBuffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(new[] { Vector3.Zero }))
                emitVelocityBuffer = velocityVertexBuffer.AcquireReadView();
            using (var defaultColorVertexBuffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(new[] { (Color4)Color.White }))
                defaultEmitColorBuffer = defaultColorVertexBuffer.AcquireReadView();


        }

        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            // Without a position buffer, or while disabled, nothing is bound or dispatched.
            if (EmitPositionBuffer == null || !Enabled) return ParticleEmitterResult.DidNotRun();
            // Position and velocity are always written; other attributes are added only when the
            // target binder holds them.
            var attributes = ParticleAttribute.Position | ParticleAttribute.Velocity;

            var withInitialPosition = false;

            if (emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition))
            {
                attributes |= ParticleAttribute.InitialPosition;
                withInitialPosition = true;
            }

            var withColor = false;

            if (emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color))
            {
                attributes |= ParticleAttribute.Color;
                withColor = true;
            }

            // Uploaded transposed, as SharpDX matrices are row-major while HLSL constant buffers
            // default to column-major packing.
            bufferData.EmitterTransform = Matrix.Transpose(EmitterTransform);
            // A null EmitCount means the whole buffer: 1000 positions give EmitterCount 1000,
            // while EmitCount 200 gives 200. EmitOffset is passed through unmodified.
            bufferData.EmitterCount = EmitCount ?? EmitPositionBuffer.ElementCount;
            bufferData.positionCount = EmitPositionBuffer.ElementCount;
            bufferData.emitOffset = EmitOffset;

            bufferData.velocityCount = 1;

            // With no caller color buffer the default one-element white buffer is bound instead,
            // so the count must be 1.
            bufferData.colorCount = EmitColorBuffer == null ? 1 : EmitColorBuffer.ElementCount;

            if (withColor)
            {
                graphicsContext.SetComputeState(shaders.GetPositionColorEmitter(withInitialPosition));
                if (EmitColorBuffer != null)
                    graphicsContext.ResourceBindings.AttachBufferReadView(EmitColorBuffer, 2);
                else
                    graphicsContext.ResourceBindings.AttachBufferReadView(defaultEmitColorBuffer, 2);
            }
            else
            {
                graphicsContext.SetComputeState(shaders.GetPositionEmitter(withInitialPosition));
            }

            // The write binding stays open through the constant-buffer upload and dispatch and is
            // disposed only after DispatchX.
            var writeBind = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attributes);

            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0);

            graphicsContext.ResourceBindings.AttachBufferReadView(EmitPositionBuffer, 0);
            graphicsContext.ResourceBindings.AttachBufferReadView(emitVelocityBuffer, 1);

            // 128 threads per group, so 1000 particles take 8 groups (1000 / 128 rounded up), the
            // same grouping as GetDispatcherForEmitted.
            graphicsContext.DispatchX(bufferData.EmitterCount, 128);

            writeBind.Dispose();  

            graphicsContext.ResourceBindings.AttachBufferReadView(EmitPositionBuffer, 0);   
            
            // The count is computed on the CPU, so a handler such as
            // CpuParticleCountManager.HandleStaticResult can add it directly without a GPU
            // readback.
            return ParticleEmitterResult.Static((uint)bufferData.EmitterCount, attributes);
        }

        /// <summary>
        /// Only resources created in the constructor are released; the caller's position and color
        /// buffers are left alone.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref emitVelocityBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref defaultEmitColorBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref cbuffer);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        /// <summary>
        /// Uploaded as raw bytes by WriteConstantBuffer, so field order and types decide what the
        /// shader reads.
        /// </summary>
        private struct data
        {
            public Matrix EmitterTransform;

            public int EmitterCount;
            public int positionCount;
            public int velocityCount;
            public int colorCount;
            public int sizeCount;
            public int texCoordCount;

            public uint EmitterID;
            public int emitOffset;
        }
    }
}
