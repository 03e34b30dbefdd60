/*
 * Emits one particle per element of a CPU-side position spread. Spreads set through the write-only
 * properties are held in dynamic GPU buffers. Emit refreshes these buffers, picks a position-only
 * or a position-and-color shader, writes the element counts to constant buffer 0, and dispatches
 * once. Velocity and color spreads may differ in length from the positions, so their counts are
 * passed separately in the constant data. The emitter owns its buffers and constant buffer and
 * frees them in Dispose, returning the shader collection to the device factory.
 */
using SeldaVik.Core.Collections;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class SpreadEmitter : IParticleEmitter, System.IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private SpreadDynamicBuffer<Vector3> positionBuffer;
        private SpreadDynamicBuffer<Vector3> velocityBuffer;
        private SpreadDynamicBuffer<Color4> colorBuffer;

        private BufferEmitterShaders shaders;

        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        /// <summary>
        /// Setter-only: each value goes straight to its backing dynamic buffer and cannot be read
        /// back through this class.
        /// </summary>
        public Spread<Vector3> Position { set { positionBuffer.SetSpread(value); } }
        public Spread<Vector3> Velocity { set { velocityBuffer.SetSpread(value); } }
        public Spread<Color4> Color { set { colorBuffer.SetSpread(value); } }

        public string Name { get { return "Spread"; } }
        public bool Enabled = true;

        public SpreadEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BufferEmitterShaders>();
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();

            // Each buffer is constructed with the argument 32 before any spread is assigned.
            positionBuffer = new SpreadDynamicBuffer<Vector3>(graphicsDevice, 32);
            velocityBuffer = new SpreadDynamicBuffer<Vector3>(graphicsDevice, 32);
            colorBuffer = new SpreadDynamicBuffer<Color4>(graphicsDevice, 32);
        }

        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            // An empty position spread means there is nothing to emit, whatever the velocity or
            // color buffers hold.
            if (positionBuffer.ElementCount == 0 || !Enabled)
            {
                return ParticleEmitterResult.DidNotRun();
            }

            // The particle count follows the position spread. For example, 10 positions and 3
            // velocities give EmitterCount 10, positionCount 10 and velocityCount 3, while
            // colorCount is whatever the color buffer holds.
            bufferData.EmitterCount = positionBuffer.ElementCount;
            bufferData.positionCount = positionBuffer.ElementCount;
            bufferData.colorCount = colorBuffer.ElementCount;
            bufferData.velocityCount = velocityBuffer.ElementCount;

            ParticleAttribute emitAttributes = ParticleAttribute.Position | ParticleAttribute.Velocity;

            bool hasInitialPosition = false;
            if (emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition))
            {
                emitAttributes |= ParticleAttribute.InitialPosition;
                hasInitialPosition = true;
            }

            // Position and velocity are always updated; color is updated only on the branch that
            // uses it.
            positionBuffer.Update(graphicsContext);
            velocityBuffer.Update(graphicsContext);

            // Color is emitted only when a color spread has been set and the binder has a Color
            // attribute. Otherwise the position-only shader runs and this method binds nothing to
            // read slot 2.
            if (colorBuffer.InnerSpread != null && emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color))
            {
                emitAttributes |= ParticleAttribute.Color;
                graphicsContext.SetComputeState(shaders.GetPositionColorEmitter(hasInitialPosition));

                colorBuffer.Update(graphicsContext);
                // Bound here, before BindForWrite, because only this branch uses read slot 2.
                graphicsContext.ResourceBindings.AttachBufferReadView(colorBuffer.ReadView, 2, ResourceBindingStageFlags.Compute);
            }
            else
            {
                graphicsContext.SetComputeState(shaders.GetPositionEmitter(hasInitialPosition));
            }

            var attributeBindings = emitterContext.ResourceBinder.BindForWrite(graphicsContext, emitAttributes);

            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(positionBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(velocityBuffer.ReadView, 1, ResourceBindingStageFlags.Compute);

            // Dispatches over EmitterCount with 128 as the second argument; the same count is then
            // reported as a static emission.
            graphicsContext.DispatchX(bufferData.EmitterCount, 128);

            attributeBindings.Dispose();

            return ParticleEmitterResult.Static((uint)bufferData.EmitterCount, emitAttributes);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref cbuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref positionBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref velocityBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref colorBuffer);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        /// <summary>
        /// Sequential layout fixes the field order, which WriteConstantBuffer copies into the
        /// constant buffer unchanged.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        private struct data
        {
            public int EmitterCount;	// Number of particles to create

            public int positionCount;	// Number of position
            public int velocityCount;	// Number of velocities
            public int colorCount;	// Number of colors
            public int sizeCount;		// Number of sizes	
        }
    }
}
