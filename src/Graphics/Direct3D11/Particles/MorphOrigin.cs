using System;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// GPU-based particle behaviour that morphs particle positions using their initial positions.
    /// </summary>
    public class MorphOrigin : IParticleBehaviour, IDisposable
    {
        #region - Structures -

        /// <summary>
        /// Shader constant buffer.
        /// </summary>
        private struct data
        {
            /// <summary>
            /// Morph amount, copied from the public Amount field on every Apply.
            /// </summary>
            public float Amount;
        }

        #endregion

        #region - Variables -

        /// <summary>
        /// Graphics Device.
        /// </summary>
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Shader Collection.
        /// </summary>
        private MorphOriginShaders shaders;

        /// <summary>
        /// Shader constant buffer data.
        /// </summary>
        private data bufferData;

        /// <summary>
        /// Shader constant buffer.
        /// </summary>
        private DynamicConstantBuffer cbuffer;

        #endregion

        #region - Properties -

        #region Amount

        /// <summary>
        /// Gets or sets the amount of the morph.
        /// </summary>
        public float Amount;

        #endregion

        #region Kind

        /// <summary>
        /// Gets a value indicating what kind of behaviour this item represents.
        /// </summary>
        public ParticleBehaviourKind Kind
        {
            // Runs after integration, so it acts on this step's integrated positions.
            get { return ParticleBehaviourKind.PostIntegrate; }
        }

        #endregion

        #region Name

        /// <summary>
        /// Gets the display name for this behaviour.
        /// </summary>
        public string Name
        {
            get { return "Morph Origin"; }
        }

        #endregion

        #region Binding Requirements

        /// <summary>
        /// Gets the attribute bindings that should be applied for the particle context.
        /// </summary>
        public BindingRequirements? BindingRequirements
        {
            // Reads InitialPosition and writes Position, so the particle buffers must carry
            // initial positions.
            get { return new BindingRequirements(ParticleAttribute.InitialPosition, ParticleAttribute.Position, true); }
        }

        #endregion

        #region Enabled

        /// <summary>
        /// Gets a value indicting whether this behaviour is enabled.
        /// </summary>
        public bool Enabled
        {
            get;
            set;
        }

        #endregion
        #endregion

        #region - Initialization -

        /// <summary>
        /// Initializes a new instance of the MorphOrigin class.
        /// </summary>
        public MorphOrigin(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<MorphOriginShaders>(SchaderCollectionStorage.Default);

            // The constant buffer layout follows the data struct, so any field added there changes
            // what the shader receives.
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        #endregion
        #region - Cleanup -

        /// <summary>
        /// Releases the shader collection and the constant buffer used by this
        /// instance of the MorphOrigin.
        /// </summary>
        public void Dispose()
        {
            // Returns the shader collection to the factory that created it, then disposes the
            // constant buffer.
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            Utilities.SafeDispose(ref this.cbuffer);
        }

        #endregion

        #region - Methods -

        #region Create Behaviour

        /// <summary>
        /// Always dispatches. The current Amount is uploaded on every call.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            // Set compute state
            bufferData.Amount = Amount;
            graphicsContext.SetComputeState(this.shaders.GetShader(behaviourContext.ApplyOnSelection));

            // Write Constant buffer
            graphicsContext.WriteConstantBuffer<data>(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            // Perform the dispatch
            behaviourContext.DispatchAll(graphicsContext);
        }

        #endregion

        #endregion
    }
}
