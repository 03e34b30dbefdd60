/*
 * Applies a flocking force to particles, reading Position and Velocity and writing Force. Callers
 * fill the public bufferData struct and targetBuffer directly. Each Apply uploads the struct to a
 * dynamic constant buffer, binds the Flock shader that matches the selection flag, the buffer and
 * the target view, then dispatches over the particles. The constructor takes the shader collection
 * and buffer from the device, and Dispose returns them.
 */
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class Flock : IParticleBehaviour, System.IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private FlockShaders shaders;

        /// <summary>
        /// Public so callers set the distances, strengths and target settings in place. It is
        /// copied to the GPU on every Apply, so edits take effect on the next call.
        /// </summary>
        public data bufferData;
        /// <summary>
        /// Attached to the compute stage at the context's StartReadSlot on every Apply.
        /// </summary>
        public StructuredBufferReadView targetBuffer;

        private DynamicConstantBuffer cbuffer;

        public ParticleBehaviourKind Kind { get { return ParticleBehaviourKind.ForceField; } }
        public bool Enabled { get; set; }

        public string Name { get { return "Flock"; } }

        public BindingRequirements? BindingRequirements
        {
            get
            {
                return new BindingRequirements(
                    ParticleAttribute.Position | ParticleAttribute.Velocity, 
                    ParticleAttribute.Force, 
                    true);
            }
        }

        /// <summary>
        /// Field order sets the bytes copied into the constant buffer, so reordering or inserting
        /// fields changes what the shader receives.
        /// </summary>
        public struct data
        {
            public bool useTargetBuffer;
            public uint targetBufferCount;
            public float targetWeight;
            public float AlignmentDistance;
            public float SeparationDistance;
            public float CohesionDistance;
            public float AlignStrength;
            public float SeparationStrength;
            public float CohesionStrength;
        }        

        public Flock(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FlockShaders>(SchaderCollectionStorage.Default);
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            graphicsContext.SetComputeState(shaders.GetShader(behaviourContext.ApplyOnSelection));
            // Uploads the current struct before the buffer is bound and the dispatch runs.
            graphicsContext.WriteConstantBuffer<data>(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(targetBuffer, behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
            behaviourContext.DispatchAll(graphicsContext);
        }

        public void Dispose()
        {
            // Releases the collection back to the factory and disposes the buffer through
            // Utilities.SafeDispose.
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Utilities.SafeDispose(ref cbuffer);
        }
    }
}
