/*
 * Computes a particle force from current and initial positions on the GPU, reading Position and
 * InitialPosition and writing Force. The public Amount field is copied into a one-float constant
 * buffer at the start of each Apply. The OriginForce shader that matches the selection flag is
 * then bound and dispatched. No texture or extra buffer is bound.
 */
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ForceOrigin : IParticleBehaviour
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private ForceOriginShaders shaders;
        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        /// <summary>
        /// A plain field rather than a setter. Apply copies it into bufferData on each call, so the
        /// latest value reaches the shader.
        /// </summary>
        public float Amount;

        public ParticleBehaviourKind Kind { get { return ParticleBehaviourKind.ForceField; } }
        public string Name { get { return "Force to Origin"; } }

        public BindingRequirements? BindingRequirements
        {
            get
            {
                return new BindingRequirements(
                    ParticleAttribute.Position | ParticleAttribute.InitialPosition, 
                    ParticleAttribute.Force, 
                    true);
            }
        }

        /// <summary>
        /// Holds only Amount, so the upload is a single 4-byte float.
        /// </summary>
        struct data
        {
            public float Amount;
        }

        public bool Enabled { get; set; }

        public ForceOrigin(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ForceOriginShaders>(SchaderCollectionStorage.Default);
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            // This copy must come before WriteConstantBuffer, or the previous Amount would be
            // uploaded.
            bufferData.Amount = Amount;

            graphicsContext.SetComputeState(shaders.GetShader(behaviourContext.ApplyOnSelection));
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            behaviourContext.DispatchAll(graphicsContext);
        }

        public void Dispose()
        {
            // Disposes the owned buffer, then returns the shared collection to the factory.
            Utilities.SafeDispose(ref cbuffer);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
