using System;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// GPU-based particle behaviour that modifies the color of particles that are inside
    /// a density texture.
    /// </summary>
    public class ColorDensity : IParticleBehaviour, IDisposable
    {
        #region - Structures -

        /// <summary>
        /// Shader constant buffer.
        /// </summary>
        private struct data
        {
            /// <summary>
            /// Stored already transposed by the VolumeTransform setter, ready for the shader's
            /// matrix layout.
            /// </summary>
            public Matrix VolumeTransform;
            /// <summary>
            /// Multiplier applied to the sampled density.
            /// </summary>
            public float DensityFactor;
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
        private ColorDensityShaders shaders;

        /// <summary>
        /// Shader constant buffer data.
        /// </summary>
        private data bufferData;

        /// <summary>
        /// Shader constant buffer.
        /// </summary>
        private DynamicConstantBuffer cbuffer;


        /// <summary>
        /// Density of particles.
        /// </summary>
        public Texture3dReadView DensityTexture;

        /// <summary>
        /// Density texture sampler.
        /// </summary>
        public SharpDX.Direct3D11.SamplerState Sampler;

        #endregion

        #region - Properties -

        #region DensityFactor

        /// <summary>
        /// Sets the multiplier for the density.
        /// </summary>
        public float DensityFactor
        {
            // Write-only. The value takes effect on the next Apply.
            set
            {
                this.bufferData.DensityFactor = value;
            }
        }

        #endregion

        #region VolumeTransform

        /// <summary>
        /// Sets the volume transform. This will be applied to all positions
        /// Required to position the volume in world space.
        /// </summary>
        public Matrix VolumeTransform
        {
            set
            {
                // SharpDX matrices are row-major. The transpose lays the matrix out as the
                // shader's constant buffer expects.
                this.bufferData.VolumeTransform = Matrix.Transpose(value);
            }
        }

        #endregion

        #region Kind

        /// <summary>
        /// Gets a value indicating what kind of behaviour this item represents.
        /// </summary>
        public ParticleBehaviourKind Kind
        {
            // Runs after integration, so the density is sampled at this step's final positions.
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
            get { return "Color Density"; }
        }

        #endregion

        #region Binding Requirements

        /// <summary>
        /// Gets the attribute bindings that should be applied for the particle context.
        /// </summary>
        public BindingRequirements? BindingRequirements
        {
            // Reads Position and writes Color.
            get { return new BindingRequirements(ParticleAttribute.Position, ParticleAttribute.Color, true); }
        }

        #endregion
        #endregion

        #region - Initialization -

        /// <summary>
        /// Initializes a new instance of the ColorDensity class.
        /// </summary>
        public ColorDensity(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ColorDensityShaders>(SchaderCollectionStorage.Default);
            // The constant buffer layout follows the data struct, so any field added there changes
            // what the shader receives.
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        #endregion
        #region - Cleanup -

        /// <summary>
        /// Releases the shader collection and the constant buffer used by this
        /// instance of the ColorDensity.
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
        /// Samples the 3D density texture at each particle. Nothing is dispatched while
        /// DensityTexture is null.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            if (DensityTexture != null)
            {
                // Set compute state
                ColorDensityShaders.ColorWriteMode writeMode = ColorDensityShaders.ColorWriteMode.Alpha;
                // Only the two four-channel float formats write full RGBA. Every other format
                // writes alpha only.
                if (DensityTexture.Format == SharpDX.DXGI.Format.R32G32B32A32_Float 
                    || DensityTexture.Format == SharpDX.DXGI.Format.R16G16B16A16_Float)
                {
                    writeMode = ColorDensityShaders.ColorWriteMode.Rgba;
                }

                // The variant index is the write mode times two, plus one when applying on the
                // selection.
                graphicsContext.SetComputeState(this.shaders.GetShader(writeMode, behaviourContext.ApplyOnSelection));

                // Write Constant buffer
                graphicsContext.WriteConstantBuffer<data>(this.cbuffer, ref this.bufferData);
                graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

                // Attach textures
                graphicsContext.ResourceBindings.AttachTextureReadView(DensityTexture, behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
                // With no user sampler, a linear sampler with a black border is used, so positions
                // outside the volume sample as black.
                if (Sampler != null)
                {
                    graphicsContext.ResourceBindings.AttachSampler(Sampler, 0, ResourceBindingStageFlags.Compute);
                }
                else
                {
                    graphicsContext.ResourceBindings.AttachSampler( 
                        this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearBlackBorder), 0, ResourceBindingStageFlags.Compute
                        );
                }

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
