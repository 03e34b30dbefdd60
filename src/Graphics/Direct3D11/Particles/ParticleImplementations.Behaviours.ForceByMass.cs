/*
 * A pre-integrate behaviour that reads Mass and writes Force by dispatching a compute shader with
 * no parameters of its own. It creates its shader collection in the constructor and returns it to
 * the factory on Dispose.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;

    public class ForceByMass : IParticleBehaviour
    {
        #region Constructors and Destructors

        public ForceByMass(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ForceByMassShaders>();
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

        public string Name
        {
            get
            {
                return "Force by Mass";
            }
        }

        public BindingRequirements? BindingRequirements
        {
            get
            {
                // Mass is the only declared input and Force the only output. AutoAttach is set,
                // and nothing is bound manually in Apply.
                return new BindingRequirements(ParticleAttribute.Mass, ParticleAttribute.Force, true);
            }
        }

        /// <summary>
        /// Only the shader variant is chosen before DispatchAll. No constant buffer or extra view
        /// is bound, so the shader depends solely on the bindings the context provides.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            graphicsContext.SetComputeState(this.shaders.GetShader(behaviourContext.ApplyOnSelection));
            behaviourContext.DispatchAll(graphicsContext);
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Releases the shared collection through the factory. There is no other resource to free.
        /// </summary>
        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }

        #endregion

        #region Fields

        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private ForceByMassShaders shaders;

        #endregion
    }
}
