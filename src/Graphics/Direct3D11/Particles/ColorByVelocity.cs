using System;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// GPU-based particle behaviour that modifies the color of particles based on a curve
    /// that takes velocity as a parameter.
    /// </summary>
    public class ColorByVelocity : IParticleBehaviour, IDisposable
    {
        #region - Structures -

        /// <summary>
        /// Shader constant buffer.
        /// </summary>
        private struct data
        {
            /// <summary>
            /// Multiplier handed to the shader with the velocity value. Set only through the
            /// write-only Factor property.
            /// </summary>
            public float factor;
            /// <summary>
            /// Number of curves in the texture array. Written only when the curve texture has more
            /// than one slice.
            /// </summary>
            public uint curveCount;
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
        private ColorByVelocityShaders shaders;

        /// <summary>
        /// Shader constant buffer data.
        /// </summary>
        private data bufferData;

        /// <summary>
        /// Shader constant buffer.
        /// </summary>
        private DynamicConstantBuffer cbuffer;

        /// <summary>
        /// Write Mode
        /// </summary>
        public ColorByVelocityShaders.ColorWriteMode ColorWriteMode;

        /// <summary>
        /// Write color based on a Curve
        /// </summary>
        public Texture1dReadView CurveTexture;

        /// <summary>
        /// Curve sampler.
        /// </summary>
        public SharpDX.Direct3D11.SamplerState CurveSampler;

        #endregion

        #region - Properties -

        #region Factor

        /// <summary>
        /// Sets the velocity factor that is passed to the shader.
        /// </summary>
        public float Factor
        {
            // Write-only. The value is kept in the cached constant data and reaches the GPU on the
            // next Apply.
            set
            {
                this.bufferData.factor = value;
            }
        }

        #endregion

        #region Kind

        /// <summary>
        /// Gets a value indicating what kind of behaviour this item represents.
        /// </summary>
        public ParticleBehaviourKind Kind
        {
            // Runs after integration, so it colours by the velocity produced in this step.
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

        #region Name

        /// <summary>
        /// Gets the display name for this behaviour.
        /// </summary>
        public string Name
        {
            get { return "Color By Velocity"; }
        }

        #endregion

        #region Binding Requirements

        /// <summary>
        /// Gets the attribute bindings that should be applied for the particle context.
        /// </summary>
        public BindingRequirements? BindingRequirements
        {
            // Reads Velocity and writes Color.
            get { return new BindingRequirements(ParticleAttribute.Velocity, ParticleAttribute.Color, true); }
        }

        #endregion
        #endregion

        #region - Initialization -

        /// <summary>
        /// Initializes a new instance of the ColorByVelocity class.
        /// </summary>
        public ColorByVelocity(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            // The collection comes from the device factory and must be handed back to it in
            // Dispose rather than disposed directly.
            this.shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ColorByVelocityShaders>(SchaderCollectionStorage.Default);

            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
            // Defaults to writing all four colour channels.
            this.ColorWriteMode = ColorByVelocityShaders.ColorWriteMode.Rgba;
        }

        #endregion
        #region - Cleanup -

        /// <summary>
        /// Releases the shader collection and the constant buffer used by this
        /// instance of the ColorByVelocity.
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
        /// Colours particles from the curve texture. Nothing is dispatched while CurveTexture is
        /// null.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            if (CurveTexture != null)
            {
                // Set compute state
                if (CurveTexture.ParentTexture.Description.ArraySize > 1)
                {
                    // An array texture selects the array shader and reports the slice count. With
                    // a single curve, curveCount keeps its previous value.
                    bufferData.curveCount = (uint)CurveTexture.ParentTexture.Description.ArraySize;
                    // The variant is picked from the write mode and from whether only selected
                    // particles are processed.
                    graphicsContext.SetComputeState(this.shaders.GetCurveArrayShader(ColorWriteMode, behaviourContext.ApplyOnSelection));
                }
                else
                {
                    graphicsContext.SetComputeState(this.shaders.GetCurveShader(ColorWriteMode, behaviourContext.ApplyOnSelection));
                }

                // Bind Textures
                graphicsContext.ResourceBindings.AttachTextureReadView(CurveTexture, behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
                // The sampler always goes to slot 0, while the texture goes to the context's first
                // free read slot.
                graphicsContext.ResourceBindings.AttachSampler(CurveSampler, 0, ResourceBindingStageFlags.Compute);

                // Write Constant buffer
                graphicsContext.WriteConstantBuffer<data>(this.cbuffer, ref this.bufferData);
                // The buffer is written before binding, so the dispatch sees the current Factor
                // and curveCount.
                graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

                // Perform the dispatch
                behaviourContext.DispatchAll(graphicsContext);

                // Release Textures
                graphicsContext.ResourceBindings.DetachResourceReadView(behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
            }
        }

        #endregion

        #endregion
    }
}
