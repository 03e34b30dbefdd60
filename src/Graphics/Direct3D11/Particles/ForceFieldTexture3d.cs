/*
 * Adds a force sampled from a 3D texture to particle forces, reading Position and writing Force.
 * Strength and Transform write into a private struct. Each Apply uploads that struct, binds the 3D
 * variant of the texture force shaders, the texture and a sampler, dispatches over the particles,
 * then detaches the texture. The constructor gets shaders and a dynamic buffer from the device,
 * and Dispose hands both back.
 */
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ForceFieldTexture3d : IParticleBehaviour
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private TextureForceFieldShaders shaders;
        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        /// <summary>
        /// Bound at the context's StartReadSlot with no null check, unlike the distance-field
        /// behaviour, which skips Apply when its texture is missing.
        /// </summary>
        public Texture3dReadView ForceField;
        /// <summary>
        /// Optional. When it is null, the device's LinearBlackBorder preset is bound to sampler
        /// slot 0.
        /// </summary>
        public SharpDX.Direct3D11.SamplerState Sampler;

        public SharpDX.Vector3 Strength { set { bufferData.fieldStrength = value; } }
        /// <summary>
        /// Stored transposed. Writing fieldTransform any other way would bypass that step.
        /// </summary>
        public SharpDX.Matrix Transform { set { bufferData.fieldTransform = SharpDX.Matrix.Transpose(value); } }

        public ParticleBehaviourKind Kind { get { return ParticleBehaviourKind.ForceField; } }
        public bool Enabled { get; set; }
        public string Name { get { return "Force Field 3d"; } }

        public BindingRequirements? BindingRequirements
        {
            get
            {
                return new BindingRequirements(
                    ParticleAttribute.Position, 
                    ParticleAttribute.Force, 
                    true);
            }
        }

        /// <summary>
        /// The upload is the 64-byte matrix with the strength vector at byte 64, 76 bytes in all.
        /// </summary>
        struct data
        {
            public SharpDX.Matrix fieldTransform;
            public SharpDX.Vector3 fieldStrength;
        }

        public ForceFieldTexture3d(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TextureForceFieldShaders>(SchaderCollectionStorage.Default);
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            // Shares TextureForceFieldShaders with the 2D behaviour but asks for the 3D variant.
            graphicsContext.SetComputeState(shaders.GetShader3d(behaviourContext.ApplyOnSelection));
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachTextureReadView(ForceField, behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
            if (Sampler != null)
            {
                graphicsContext.ResourceBindings.AttachSampler(Sampler, 0, ResourceBindingStageFlags.Compute);
            }
            else
            {
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearBlackBorder), 0, ResourceBindingStageFlags.Compute);
            }
            behaviourContext.DispatchAll(graphicsContext);
            // Frees the read slot used for the texture once the dispatch is issued.
            graphicsContext.ResourceBindings.DetachResourceReadView(behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            cbuffer.Dispose();
        }
    }
}
