/*
 * A pre-integrate behaviour that reads Position and writes Force. Strength, Frequency and Offset
 * are staged through setters into a padded struct. Each Apply uploads that struct to constant
 * buffer slot 0 and dispatches the selected compute shader variant. The constant buffer and shader
 * collection are created in the constructor and freed in Dispose.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SharpDX;

    public class NoiseForceMultiplier : IParticleBehaviour
    {
        #region Constructors and Destructors

        public NoiseForceMultiplier(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ForceNoiseMultiplierShaders>();
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        #endregion

        #region Public Properties

        public string Name
        {
            get
            {
                return "Noise Force Multiplier";
            }
        }

        /// <summary>
        /// Strength, Frequency and Offset are write-only. They only update bufferData, and the GPU
        /// sees them at the next Apply.
        /// </summary>
        public Vector3 Strength
        {
            set
            {
                this.bufferData.Strength = value;
            }
        }

        public Vector3 Frequency
        {
            set
            {
                this.bufferData.Frequency = value;
            }
        }

        public Vector3 Offset
        {
            set
            {
                this.bufferData.Offset = value;
            }
        }

        #endregion

        #region Implementation of IParticleBehaviour

        public ParticleBehaviourKind Kind
        {
            get
            {
                return ParticleBehaviourKind.PreIntegrate;
            }
        }

        public bool Enabled { get; set; }

        public BindingRequirements? BindingRequirements
        {
            get
            {
                return new BindingRequirements(ParticleAttribute.Position, ParticleAttribute.Force, true);
            }
        }

        /// <summary>
        /// The constant buffer is written after the shader is set and before the dispatch. That way
        /// the shader reads the values staged since the last Apply, at compute slot 0.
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
        /// Disposes the owned constant buffer first, then hands the shader collection back to the
        /// factory.
        /// </summary>
        public void Dispose()
        {
            this.cbuffer.Dispose();
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }

        #endregion

        #region Fields

        private Direct3D11GraphicsDevice graphicsDevice;

        private ForceNoiseMultiplierShaders shaders;

        private data bufferData;

        private DynamicConstantBuffer cbuffer;

        #endregion

        /// <summary>
        /// Each float is 4 bytes. Frequency takes bytes 0 to 11, _dummy 12 to 15, Strength 16 to
        /// 27, _dummy2 28 to 31, and Offset starts at 32.
        /// </summary>
        private struct data
        {
            public Vector3 Frequency;
            /// <summary>
            /// The padding floats start each Vector3 at a 16-byte boundary, which is how the
            /// shader's constant buffer packs them. Removing either one would shift every later
            /// field.
            /// </summary>
            public float _dummy;
            public Vector3 Strength;
            public float _dummy2;
            public Vector3 Offset;
        }
    }
}
