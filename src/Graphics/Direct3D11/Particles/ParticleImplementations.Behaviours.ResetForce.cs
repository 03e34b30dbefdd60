/*
 * A pre-integrate behaviour that reads no particle attribute and writes Force. Apply only selects
 * the shader variant and dispatches it, with no constant buffer or extra views. The shader
 * collection comes from the device factory in the constructor and goes back in Dispose.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SharpDX;
    using SharpDX.Direct3D11;
    using Buffer = SharpDX.Direct3D11.Buffer;

    public class ResetForce : IParticleBehaviour
    {
        #region Constructors and Destructors

        public ResetForce(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ResetForceShaders>();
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
                return "Reset Force";
            }
        }

        public BindingRequirements? BindingRequirements
        {
            get
            {
                // ParticleAttribute.None as input means only Force is declared, as the output.
                return new BindingRequirements(ParticleAttribute.None, ParticleAttribute.Force, true);
            }
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Returns the collection to the factory, which owns it.
        /// </summary>
        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Nothing is bound beyond the shader, so the dispatch relies entirely on the bindings the
        /// context supplies.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            graphicsContext.SetComputeState(this.shaders.GetShader(behaviourContext.ApplyOnSelection));
            behaviourContext.DispatchAll(graphicsContext);
        }

        #endregion

        #region Fields

        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private ResetForceShaders shaders;

        #endregion
    }
}
