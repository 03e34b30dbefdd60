/*
 * Emits particles on the GPU by running a compute shader that copies positions from a buffer,
 * replicated once for every element of a location buffer. Emit reads which attributes the particle
 * system has, chooses a shader variant to match, binds the input buffers and a constant buffer,
 * dispatches, and reports how many particles it wrote. Velocity and colour may be left unset;
 * one-element default buffers (zero velocity, white) stand in for them. The public buffer fields
 * have to be set before Emit runs, and Dispose releases the default views, the constant buffer and
 * the shader collection.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SeldaVik.Core;
    using SeldaVik.Core.Collections;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.Particles;
    using SeldaVik.Runtime.Attributes;
    using SharpDX;
    using SharpDX.Direct3D11;
    using Utilities = SeldaVik.Core.Utilities;

    public class MultiBufferPositionEmitter : IParticleEmitter, IDisposable
    {

        SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice;
        private MultiBufferEmitterShaders shaders;

        /// <summary>
        /// Field order and types make up the constant buffer layout that the compute shader reads,
        /// so reordering or retyping a field changes what the shader sees.
        /// </summary>
        struct data
        {
            public SharpDX.Matrix EmitterTransform;
            public SharpDX.Vector3 VelocityScale;
            public int EmitterTotalCount;
            public int EmitterCountPerShape;
            public int LocationCount;

            public int PositionCount;
            public int VelocityCount;
            public int ColorCount;
            public int SizeCount;

            public int EmitterID;
            public int EmitterBufferOffset;
        }

        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        public string Name
        {
            get { return "Position Buffer"; }
        }

        public StructuredBufferReadView EmitPositionBuffer;
        public StructuredBufferReadView EmitVelocityBuffer;
        /// <summary>
        /// When null, every element of EmitPositionBuffer is emitted for each location.
        /// </summary>
        public int? EmitCount;
        public int EmitOffset;
        public StructuredBufferReadView EmitLocationBuffer;
        public StructuredBufferReadView EmitScaleBuffer;
        public StructuredBufferReadView EmitColorBuffer;

        StructuredBufferReadView defaultVelocityBuffer;
        StructuredBufferReadView defaultEmitColorBuffer;

        public SharpDX.Matrix EmitterTransform = Matrix.Identity;

        public Vector3 VelocityScale = Vector3.One;

        public bool Enabled = true;

        public MultiBufferPositionEmitter(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<MultiBufferEmitterShaders>(SchaderCollectionStorage.Default);
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();


            // Only the read view is kept; the emitter disposes it in Dispose, and the using block
            // disposes the buffer object once the view is taken.
            using (var defvelocity = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(new Vector3[] { new Vector3(0) }))
            {
                defaultVelocityBuffer = defvelocity.AcquireReadView();
            }
            using (var emitcolor = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(new Color4[] { (Color4)Color.White }))
            {
                defaultEmitColorBuffer = emitcolor.AcquireReadView();
            }
        }

        /// <summary>
        /// Returns DidNotRun without touching the GPU when no position buffer is set or the emitter
        /// is disabled; otherwise EmitLocationBuffer and EmitScaleBuffer must also be set, since
        /// their element counts and views are used unconditionally.
        /// </summary>
        public ParticleEmitterResult Emit(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            if (this.EmitPositionBuffer == null || !Enabled) { return ParticleEmitterResult.DidNotRun(); }

            // Position and velocity are written every time; initial position, colour and emitter
            // ID are added only when the particle buffers provide them.
            ParticleAttribute attributes = ParticleAttribute.Position | ParticleAttribute.Velocity;
            bool hasInitialPosition = false;
            bool hasColor = false;
            bool hasemitterID = false;

            if (emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition))
            {
                attributes |= ParticleAttribute.InitialPosition;
                hasInitialPosition = true;
            }

            if (emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color))
            {
                attributes |= ParticleAttribute.Color;
                hasColor = true;
            }
            if (emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID))
            {
                attributes |= ParticleAttribute.EmitterID;
                hasemitterID = true;
            }

            // The matrix is transposed before upload so that the shader reads it in its own matrix
            // layout.
            this.bufferData.EmitterTransform = SharpDX.Matrix.Transpose(this.EmitterTransform);
            this.bufferData.EmitterCountPerShape = EmitCount != null ? EmitCount.Value : this.EmitPositionBuffer.ElementCount;
            // Each location gets its own copy of the shape: with EmitCount null, 100 positions and
            // 3 locations, 100 × 3 = 300 particles are emitted.
            this.bufferData.EmitterTotalCount = this.bufferData.EmitterCountPerShape * this.EmitLocationBuffer.ElementCount;
            this.bufferData.PositionCount = this.EmitPositionBuffer.ElementCount;
            this.bufferData.EmitterBufferOffset = EmitOffset;
            // A count of 1 without a colour buffer matches the one-element white default bound at
            // slot 2.
            this.bufferData.ColorCount = EmitColorBuffer != null ? EmitColorBuffer.ElementCount : 1;
            this.bufferData.VelocityScale = VelocityScale;
            this.bufferData.LocationCount = this.EmitLocationBuffer.ElementCount;

            if (hasColor)
            {
                // The size flag is always false here, so only the even-indexed variants are ever
                // chosen.
                graphicsContext.SetComputeState(shaders.GetPositionEmitter(true, hasInitialPosition, false, hasemitterID));
                if (EmitColorBuffer != null){graphicsContext.ResourceBindings.AttachBufferReadView(EmitColorBuffer, 2, ResourceBindingStageFlags.Compute);}
                else { graphicsContext.ResourceBindings.AttachBufferReadView(defaultEmitColorBuffer, 2, ResourceBindingStageFlags.Compute); }
            }
            else { graphicsContext.SetComputeState(shaders.GetPositionEmitter(false, hasInitialPosition, false, hasemitterID)); }

            // Binds the particle attribute buffers for writing; it stays bound until
            // binder.Dispose after the dispatch.
            var binder = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attributes, 0);

            graphicsContext.ResourceBindings.AttachBufferReadView(EmitPositionBuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(EmitLocationBuffer, 4, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(EmitScaleBuffer, 5, ResourceBindingStageFlags.Compute);

            // VelocityCount is set here, before the constant buffer write, so the upload holds the
            // count for whichever velocity view was bound.
            if (EmitVelocityBuffer != null)
            {
                graphicsContext.ResourceBindings.AttachBufferReadView(EmitVelocityBuffer, 1, ResourceBindingStageFlags.Compute);
                bufferData.VelocityCount = EmitVelocityBuffer.ElementCount;
            }
            else
            {
                graphicsContext.ResourceBindings.AttachBufferReadView(defaultVelocityBuffer, 1, ResourceBindingStageFlags.Compute);
                bufferData.VelocityCount = 1;
            }

            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            


            // Launches EmitterTotalCount threads, with 128 as the group size.
            graphicsContext.DispatchX(bufferData.EmitterTotalCount, 128);

            binder.Dispose();

            graphicsContext.ResourceBindings.AttachBufferReadView(EmitPositionBuffer, 0, ResourceBindingStageFlags.Compute);

            // Clears the compute read slots from 0, covering slots 0, 1, 2, 4 and 5 used above, so
            // the input buffers are not left bound for later passes.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 6, ResourceBindingStageFlags.Compute);

            // Reports a static emission of EmitterTotalCount particles with the attribute set that
            // was written.
            return ParticleEmitterResult.Static((uint)bufferData.EmitterTotalCount, attributes);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref defaultVelocityBuffer);
            Utilities.SafeDispose(ref defaultEmitColorBuffer);

            Utilities.SafeDispose(ref this.cbuffer);
            // The shaders come from the factory, so they are given back through Release rather
            // than disposed here.
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }
}
