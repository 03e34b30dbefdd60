/*
 * Applies a gravity-field force to particles, reading Position and writing Force. Strength,
 * Position and Mass write straight into a private struct, which every Apply uploads before binding
 * the selection-matched shader and dispatching. Nothing beyond the constant buffer is bound, so no
 * slot needs detaching. The constructor takes shaders and a buffer from the device, and Dispose
 * returns them.
 */
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class GravityFieldForce : IParticleBehaviour
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private GravityFieldForceShaders shaders;
        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        public string Name { get { return "Gravity Field"; } }

        /// <summary>
        /// Setter only. bufferData starts as a default struct, so every field is zero until it is
        /// set.
        /// </summary>
        public float Strength { set { bufferData.Strength = value; } }

        /// <summary>
        /// Written into the first three floats of the uploaded struct.
        /// </summary>
        public SharpDX.Vector3 Position { set { bufferData.Position = value; } }

        public float Mass { set { bufferData.Mass = value; } }

        public ParticleBehaviourKind Kind { get { return ParticleBehaviourKind.ForceField; } }
        public bool Enabled { get; set; }

        public BindingRequirements? BindingRequirements
        {
            get
            {
                return new BindingRequirements(
                    ParticleAttribute.Position, 
                    ParticleAttribute.Force, 
                    true);
            }
        }

        /// <summary>
        /// Position fills bytes 0–11, Mass sits at 12 to complete the first 16-byte row, and
        /// Strength follows at 16.
        /// </summary>
        struct data
        {
            public SharpDX.Vector3 Position;
            public float Mass;
            public float Strength;
        }

        public GravityFieldForce(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GravityFieldForceShaders>(SchaderCollectionStorage.Default);
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            // The selection flag picks the variant through GetPositionShader.
            graphicsContext.SetComputeState(shaders.GetPositionShader(behaviourContext.ApplyOnSelection));
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            behaviourContext.DispatchAll(graphicsContext);
        }

        public void Dispose()
        {
            // Releases the collection through the factory and disposes the buffer this instance
            // created.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            cbuffer.Dispose();
        }
    }
}
