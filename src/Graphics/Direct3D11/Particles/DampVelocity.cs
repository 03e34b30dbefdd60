using System;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// GPU behaviour that damps and/or clamps particle velocities, in the mode chosen by
    /// BehaviourMode.
    /// </summary>
    public class DampVelocity : IParticleBehaviour, IDisposable
    {
        #region - Structures -

        /// <summary>
        /// Determines the mode that is applied to velocities.
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// Velocities are simply damped by a scalar quantity.
            /// </summary>
            Damp,

            /// <summary>
            /// Velocities length are clamped.
            /// </summary>
            Clamp,

            /// <summary>
            /// Velocities length are damped then clamped.
            /// </summary>
            DampandClamp
        }

        /// <summary>
        /// Shader constant buffer.
        /// </summary>
        private struct data
        {
            /// <summary>
            /// Copied from the public MaxVelocity field on every Apply.
            /// </summary>
            public Vector3 MaxVelocity;
            /// <summary>
            /// Copied from DampAmount on every Apply.
            /// </summary>
            public float DampVelocity;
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
        private DampVelocityShaders shaders;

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

        #region MaxVelocity

        /// <summary>
        /// Gets or sets the maximum allowed velocities when the velocities are clamped or damped and clamped.
        /// </summary>
        public Vector3 MaxVelocity;

        #endregion

        #region DampAmount

        /// <summary>
        /// Gets or sets the amount that velocities are reduced by when the velocities are damped or damped 
        /// and clamped.
        /// </summary>
        public float DampAmount;

        #endregion

        #region BehaviourMode

        /// <summary>
        /// Gets or sets a value indicating the method that will be used to modify the velocities.
        /// </summary>
        public Mode BehaviourMode;

        #endregion

        #region Name

        /// <summary>
        /// Gets the display name for this behaviour.
        /// </summary>
        public string Name
        {
            get { return "Damp Velocity"; }
        }

        #endregion

        #region Kind

        /// <summary>
        /// Gets a value indicating what kind of behaviour this item represents.
        /// </summary>
        public ParticleBehaviourKind Kind
        {
            // Runs after integration, so it limits the velocity that carries into the next step.
            get { return ParticleBehaviourKind.PostIntegrate; }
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

        #region BindingRequirements

        /// <summary>
        /// Gets the attribute bindings that should be applied for the particle context.
        /// </summary>
        public BindingRequirements? BindingRequirements
        {
            // No attribute is read. Only Velocity is written.
            get { return new BindingRequirements(ParticleAttribute.None, ParticleAttribute.Velocity, true); }
        }

        #endregion

        #endregion

        #region - Initialization -

        /// <summary>
        /// Initializes a new instance of the DampVelocity class.
        /// </summary>
        public DampVelocity(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DampVelocityShaders>(SchaderCollectionStorage.Default);

            // The constant buffer layout follows the data struct, so any field added there changes
            // what the shader receives.
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        #endregion

        #region - Cleanup -

        /// <summary>
        /// Releases the shader collection and the constant buffer used by this
        /// instance of the DampVelocity.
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
        /// Unlike the colour behaviours, this always dispatches and needs no texture.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            // Set compute state
            bufferData.MaxVelocity = MaxVelocity;
            // Both values are uploaded whatever the mode. Each shader variant reads only the ones
            // it needs.
            bufferData.DampVelocity = DampAmount;
            if (BehaviourMode == Mode.Damp)
            {
                graphicsContext.SetComputeState(this.shaders.GetDampShader(behaviourContext.ApplyOnSelection));
            }
            else if (BehaviourMode == Mode.Clamp)
            {
                graphicsContext.SetComputeState(this.shaders.GetClampShader(behaviourContext.ApplyOnSelection));
            }
            else // Mode.DampandClamp
            {
                // Any value other than Damp or Clamp falls through to the damp-and-clamp shader.
                graphicsContext.SetComputeState(this.shaders.GetDampClampShader(behaviourContext.ApplyOnSelection));
            }
            // Write Constant buffer
            graphicsContext.WriteConstantBuffer<data>(cbuffer, ref bufferData);
            // Bound at slot 0 after writing, so the dispatch sees this call's values.
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            // Perform the dispatch
            behaviourContext.DispatchAll(graphicsContext);
        }

        #endregion

        #endregion
    }
}
