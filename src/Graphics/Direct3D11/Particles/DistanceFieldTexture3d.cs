/*
 * Adds a force to particles from a sampled 3D distance-field texture, reading Position and writing
 * Force. The setter-only properties write into a private constant-buffer struct. Each Apply sets
 * the inverse texture size, uploads the struct, and binds the 3D shader variant, the texture and a
 * sampler. It then dispatches over the particles and unbinds the texture slot. The constructor
 * takes a shader collection and a dynamic constant buffer from the device, and Dispose gives both
 * back.
 */
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class DistanceFieldTexture3d : IParticleBehaviour
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private DistanceForceFieldShaders shaders;
        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        /// <summary>
        /// While this is null, Apply returns without doing anything. Its Size supplies the inverse
        /// texel size on every call.
        /// </summary>
        public Texture3dReadView ForceField;
        /// <summary>
        /// Optional. When it is null, Apply binds the device's LinearBlackBorder preset to sampler
        /// slot 0 instead.
        /// </summary>
        public SharpDX.Direct3D11.SamplerState Sampler;

        public float Strength { set { bufferData.FieldStrength = value; } }
        /// <summary>
        /// The matrix is stored transposed, so fieldTransform should only be written through this
        /// setter.
        /// </summary>
        public SharpDX.Matrix Transform { set { bufferData.fieldTransform = SharpDX.Matrix.Transpose(value); } }
        public float MaxDistance { set { bufferData.MaxDist = value; } }
        public float Gamma { set { bufferData.FieldGamma = value; } }

        public ParticleBehaviourKind Kind { get { return ParticleBehaviourKind.ForceField; } }
        public bool Enabled { get; set; }
        public string Name { get { return "Distance Force Field 3d"; } }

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
        /// The upload follows field order: the 64-byte matrix, then invTextureSize at byte 64,
        /// FieldStrength at 76, MaxDist at 80 and FieldGamma at 84, for 88 bytes in all.
        /// </summary>
        struct data
        {
            public SharpDX.Matrix fieldTransform;
            public SharpDX.Vector3 invTextureSize;
            public float FieldStrength;
            public float MaxDist;
            public float FieldGamma;
        }

        public DistanceFieldTexture3d(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DistanceForceFieldShaders>(SchaderCollectionStorage.Default);
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            // With no texture there is nothing to sample, so no state is touched and no dispatch
            // is issued.
            if (ForceField == null) return;

            // Recomputed on every call, so a replaced texture is picked up. A 64×64×32 field gives
            // (0.015625, 0.015625, 0.03125).
            bufferData.invTextureSize.X = 1f / ForceField.Size.X;
            bufferData.invTextureSize.Y = 1f / ForceField.Size.Y;
            bufferData.invTextureSize.Z = 1f / ForceField.Size.Z;

            // The shader variant follows the context's ApplyOnSelection flag.
            graphicsContext.SetComputeState(shaders.GetShader3d(behaviourContext.ApplyOnSelection));
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            // The texture goes into the context's StartReadSlot, which is the same slot that is
            // detached after the dispatch.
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
            // Unbinds the texture from the compute stage once the dispatch has been issued.
            graphicsContext.ResourceBindings.DetachResourceReadView(behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
        }

        public void Dispose()
        {
            // Returns the shared shader collection to the factory rather than disposing it, then
            // disposes the buffer this instance owns.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            cbuffer.Dispose();
        }
    }
}
