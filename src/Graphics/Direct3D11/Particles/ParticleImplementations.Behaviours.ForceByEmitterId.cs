/*
 * A pre-integrate behaviour that reads EmitterID and writes Force. A caller-supplied structured
 * buffer is bound at the context's first read slot for the length of one dispatch. Unlike
 * ForceByCustomBuffer, Apply always binds and dispatches, with no attribute check. Dispose
 * releases only the shader collection.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SharpDX;
    using SharpDX.Direct3D11;

    public class ForceByEmitterId : IParticleBehaviour, IDisposable
    {
        #region Constructors and Destructors

        public ForceByEmitterId(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ForceByEmitterIdShaders>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Assigned by the caller. Apply binds it without a null check, and Dispose does not
        /// release it.
        /// </summary>
        public StructuredBufferReadView CustomForceFactorBuffer;

        #endregion

        #region Implementation of IParticleBehaviour

        public string Name
        {
            get
            {
                return "Force By Emitter Id";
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
                // Declares EmitterID as input and Force as output, with AutoAttach set.
                return new BindingRequirements(ParticleAttribute.EmitterID, ParticleAttribute.Force, true);
            }
        }

        /// <summary>
        /// The sequence is: select the variant, bind the caller's buffer at StartReadSlot, run
        /// DispatchAll, then unbind the slot. There is no constant buffer, so nothing is written at
        /// slot 0.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            graphicsContext.SetComputeState(this.shaders.GetShader(behaviourContext.ApplyOnSelection));
            graphicsContext.ResourceBindings.AttachBufferReadView(
                this.CustomForceFactorBuffer,
                behaviourContext.StartReadSlot,
                ResourceBindingStageFlags.Compute);
            behaviourContext.DispatchAll(graphicsContext);
            // Detaching after the dispatch keeps this buffer from staying bound at StartReadSlot
            // for later behaviours.
            graphicsContext.ResourceBindings.DetachResourceReadView(
                behaviourContext.StartReadSlot,
                ResourceBindingStageFlags.Compute);
        }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }

        #endregion

        #region Fields

        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private ForceByEmitterIdShaders shaders;

        #endregion
    }
}
