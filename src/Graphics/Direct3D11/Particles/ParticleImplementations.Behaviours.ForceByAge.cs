/*
 * A pre-integrate particle behaviour that reads Age and writes Force using a compute shader. Speed
 * and Gamma are staged in a CPU-side struct through setters. Each Apply uploads that struct to a
 * dynamic constant buffer at slot 0, then dispatches over the particles. The shader collection and
 * the constant buffer are created in the constructor, and Dispose releases both.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SharpDX;

    public class ForceByAge : IParticleBehaviour, IDisposable
    {
        #region Constructors and Destructors

        public ForceByAge(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ForceByAgeShaders>();
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Speed and Gamma only change bufferData. The GPU sees a new value only when the next
        /// Apply writes the constant buffer, so changes made between Apply calls are batched.
        /// </summary>
        public float Speed
        {
            set
            {
                this.bufferData.Speed = value;
            }
        }

        public float Gamma
        {
            set
            {
                this.bufferData.Gamma = value;
            }
        }

        public string Name
        {
            get
            {
                return "Force By Age";
            }
        }

        public ParticleBehaviourKind Kind
        {
            get
            {
                return ParticleBehaviourKind.PreIntegrate;
            }
        }

        #endregion

        #region Implementation of IParticleBehaviour

        public bool Enabled { get; set; }

        public BindingRequirements? BindingRequirements
        {
            get
            {
                // A fresh value is built on every read and is never null. It declares Age as input
                // and Force as output.
                return new BindingRequirements(ParticleAttribute.Age, ParticleAttribute.Force, true);
            }
        }

        /// <summary>
        /// The order matters. The shader is chosen first, then the current Speed and Gamma are
        /// copied into the constant buffer and bound at compute slot 0 before DispatchAll.
        /// Dispatching earlier would run with whatever data was last in that slot.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            graphicsContext.SetComputeState(this.shaders.GetShader(behaviourContext.ApplyOnSelection));
            graphicsContext.WriteConstantBuffer(this.cbuffer, ref this.bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Compute);
            behaviourContext.DispatchAll(graphicsContext);
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Returns the shader collection to the factory rather than disposing it, then disposes the
        /// constant buffer this instance owns.
        /// </summary>
        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            this.cbuffer.Dispose();
        }

        #endregion

        #region Fields

        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private ForceByAgeShaders shaders;

        private data bufferData;

        private DynamicConstantBuffer cbuffer;

        #endregion

        /// <summary>
        /// The layout must match the shader's constant buffer. Speed sits at byte offset 0 and
        /// Gamma at offset 4, giving 8 bytes of data.
        /// </summary>
        private struct data
        {
            public float Speed;
            public float Gamma;
        }
    }
}
