/*
 * Emits particles on the GPU from a spline buffer. Emit picks a compute shader variant for the
 * particle attributes the binder exposes, writes the public Data block to constant buffer 0, binds
 * the caller's SplineBuffer and a fixed buffer of random values, then dispatches one pass. The
 * caller owns SplineBuffer and must fill Data, notably ParticleEmitterCount, before calling Emit.
 * The emitter owns the constant buffer and the random view and frees them in Dispose; the shader
 * collection goes back to the device factory.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths.Generators;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class SplineEmitter : IParticleEmitter, System.IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        public string Name { get { return "Spline"; } }
        public bool Enabled = true;

        public StructuredBufferReadView SplineBuffer;
        private SplineEmitterShaders shaders;

        private DynamicConstantBuffer cbuffer;
        /// <summary>
        /// Length of the random buffer. The constructor copies this value into Data.RandomCount, so
        /// the two must change together.
        /// </summary>
        private const int UvCount = 65536;

        //random UV buffer
        private StructuredBufferReadView randomUvBufferView;

        /// <summary>
        /// Public so callers can set the transform, color, counts and UV range each frame; Emit
        /// writes the whole struct to the constant buffer on every call.
        /// </summary>
        public data Data;

        public SplineEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SplineEmitterShaders>();
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
            // The random table is filled once and never changes, because it goes into an immutable
            // buffer.
            float[] randomValues = RandomGenerator.GenerateFloat(UvCount, 0, 1, 0.5f);


            // The buffer object is disposed when the using block ends. Only its read view is kept,
            // and that view is what Dispose releases.
            using (var randomUvBuffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<float>(randomValues, UvCount))
            {
                randomUvBufferView = randomUvBuffer.AcquireReadView();
            }

            Data.RandomCount = UvCount;
        }

        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            // Without a spline source, or when the emitter is disabled, nothing is bound or
            // dispatched.
            if (SplineBuffer == null || !Enabled)
                return ParticleEmitterResult.DidNotRun();

            bool allowInitialPosition = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            bool allowColor = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color);
            bool allowEmitterId = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);

            // Position and Velocity are always written. Color, EmitterID and InitialPosition are
            // added only when the binder has them, and the same three flags pick the shader, so
            // its outputs match the bound buffers.
            ParticleAttribute attributes = ParticleAttribute.Position | ParticleAttribute.Velocity;
            if (allowColor) attributes |= ParticleAttribute.Color;
            if (allowEmitterId) attributes |= ParticleAttribute.EmitterID;
            if (allowInitialPosition) attributes |= ParticleAttribute.InitialPosition;

            var emitterComputeShader = shaders.GetEmitter(allowInitialPosition, allowColor, allowEmitterId);
            graphicsContext.SetComputeState(emitterComputeShader);
            var bindResult = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attributes);

            graphicsContext.WriteConstantBuffer(cbuffer, ref Data);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(SplineBuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(randomUvBufferView, 1, ResourceBindingStageFlags.Compute);

            // The emitted count comes straight from Data. For example, 1000 is passed to DispatchX
            // together with 128 and is reported back as a static count of 1000.
            int emitterCount = Data.ParticleEmitterCount;
            graphicsContext.DispatchX(emitterCount, 128);

            // Clears read slots 0 and 1, which hold the spline and random buffers.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Compute);

            bindResult.Dispose();

            return ParticleEmitterResult.Static((uint)emitterCount, attributes);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref cbuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref randomUvBufferView);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        /// <summary>
        /// Sequential layout keeps the declared field order. WriteConstantBuffer copies this struct
        /// as-is, so the order must match what the shader reads.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        public struct data
        {
            public Matrix Transform;

            public Color4 BaseColor;
            public Vector3 VelocityScale;

            public int ParticleEmitterCount;
            public int EmitterID;

            public float minUV;
            public float inverseRangeUV;
            public int RandomOffset;
            public int RandomCount;

            public int SplineCount;
            public int ControlPointPerSpline;
        }
    }
}
