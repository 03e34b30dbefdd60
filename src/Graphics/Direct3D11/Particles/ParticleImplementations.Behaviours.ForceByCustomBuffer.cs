/*
 * A pre-integrate behaviour that scales particle force from a caller-supplied structured buffer.
 * The caller assigns CustomForceFactorBuffer. On Apply, when the particle resources include the
 * Custom attribute, the buffer is bound at the context's first read slot, the chosen shader
 * variant is dispatched, and the slot is then unbound. Only the shader collection is owned and
 * released on Dispose.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SharpDX;
    using SharpDX.Direct3D11;

    public class ForceByCustomBuffer : IParticleBehaviour, IDisposable
    {
        #region Constructors and Destructors

        public ForceByCustomBuffer(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ForceByCustomBufferShaders>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Set by the caller before Apply; this class never creates or disposes it. It is bound
        /// as-is at StartReadSlot.
        /// </summary>
        public StructuredBufferReadView CustomForceFactorBuffer;
        #endregion

        #region Implementation of IParticleBehaviour

        public string Name
        {
            get
            {
                return "Force By Custom Buffer";
            }
        }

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
                return new BindingRequirements(ParticleAttribute.Custom, ParticleAttribute.Force, true);
            }
        }

        /// <summary>
        /// This behaviour uses no constant buffer. Its only extra input is the read view bound at
        /// StartReadSlot.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            // If the particle system has no Custom attribute, Apply returns without setting a
            // shader or dispatching, so the behaviour silently has no effect.
            if (behaviourContext.ResourceBinder.HasAttribute(ParticleAttribute.Custom))
            {
                graphicsContext.SetComputeState(this.shaders.GetShader(behaviourContext.ApplyOnSelection));
                graphicsContext.ResourceBindings.AttachBufferReadView(
                    this.CustomForceFactorBuffer,
                    behaviourContext.StartReadSlot,
                    ResourceBindingStageFlags.Compute);
                behaviourContext.DispatchAll(graphicsContext);
                // Unbinding after the dispatch frees StartReadSlot, so the next behaviour that
                // binds to it does not inherit this buffer.
                graphicsContext.ResourceBindings.DetachResourceReadView(
                    behaviourContext.StartReadSlot,
                    ResourceBindingStageFlags.Compute);
            }
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Only the shader collection is released. CustomForceFactorBuffer belongs to the caller.
        /// </summary>
        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }

        #endregion

        #region Fields

        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private ForceByCustomBufferShaders shaders;

        #endregion
    }
}
