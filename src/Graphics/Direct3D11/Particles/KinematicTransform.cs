using System;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// GPU-based particle behaviour that updates a particle instantaneously without performing
    /// a full integration step.
    /// </summary>
    public class KinematicTransform : IParticleBehaviour, IDisposable
    {
        #region - Structures -

        /// <summary>
        /// Shader constant buffer.
        /// </summary>
        private struct data
        {
            /// <summary>
            /// Transposed copy of the public OffsetMatrix, refreshed on every Apply.
            /// </summary>
            public Matrix OffsetMatrix;
            /// <summary>
            /// Copied from VelocityScale on every Apply.
            /// </summary>
            public float VelocityScale;
        }

        #endregion

        #region - Variables -

        /// <summary>
        /// Graphics Device.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Shader Collection.
        /// </summary>
        private KinematicTransformShaders shaders;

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

        #region OffsetMatrix

        /// <summary>
        /// Gets or sets the transform amount that is applied to each particle in
        /// one update step.
        /// </summary>
        public Matrix OffsetMatrix;

        #endregion

        #region VelocityScale

        /// <summary>
        /// Gets or sets the scale applied to the particle velocities after applying the kinematic transform.
        /// </summary>
        public float VelocityScale;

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

        #region Name

        /// <summary>
        /// Gets the display name for this behaviour.
        /// </summary>
        public string Name
        {
            get { return "Kinematic Transform"; }
        }

        #endregion

        #region Kind

        /// <summary>
        /// Gets a value indicating what kind of behaviour this item represents.
        /// </summary>
        public ParticleBehaviourKind Kind
        {
            // Runs after integration, so the offset is added on top of this step's motion.
            get { return ParticleBehaviourKind.PostIntegrate; }
        }

        #endregion

        #region Binding Requirements

        /// <summary>
        /// Gets the attribute bindings that should be applied for the particle context.
        /// </summary>
        public BindingRequirements? BindingRequirements
        {
            // Nothing is read. Both Position and Velocity are written.
            get { return new BindingRequirements(ParticleAttribute.None, ParticleAttribute.Position | ParticleAttribute.Velocity, true); }
        }

        #endregion
        #endregion

        #region - Initialization -

        /// <summary>
        /// Initializes a new instance of the KinematicTransform class.
        /// </summary>
        public KinematicTransform(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            // The collection comes from the device factory and must be handed back to it in
            // Dispose rather than disposed directly.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<KinematicTransformShaders>(SchaderCollectionStorage.Default);
            
            // The constant buffer layout follows the data struct, so any field added there changes
            // what the shader receives.
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        #endregion
        #region - Cleanup -

        /// <summary>
        /// Releases the shader collection and the constant buffer used by this
        /// instance of the KinematicTransform.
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
        /// Applies OffsetMatrix to every particle, or to the selection only, once per call. The
        /// transform therefore accumulates: calling it twice applies it twice.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            // Set compute state
            bufferData.OffsetMatrix = Matrix.Transpose(OffsetMatrix);
            // Transposes from row-major SharpDX to the shader's matrix layout. Skipping this would
            // apply the transposed transform.
            bufferData.VelocityScale = VelocityScale;
            // There is a single variant, chosen only by whether the selection is used.
            graphicsContext.SetComputeState(this.shaders.GetShader(behaviourContext.ApplyOnSelection));

            // Write Constant buffer
            graphicsContext.WriteConstantBuffer<data>(cbuffer, ref bufferData);
            // Bound at slot 0 after writing, so the dispatch sees this call's matrix.
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            // Perform the dispatch
            behaviourContext.DispatchAll(graphicsContext);
        }

        #endregion

        #endregion
    }
}
