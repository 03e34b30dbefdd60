/*
 * Pushes particles by sampling a 2D distance-field texture in a compute shader. The property
 * setters stage strength, transform, distance limit and gamma in a local struct. Each Apply adds
 * the texture's inverse size, uploads the struct, binds the texture and a sampler, dispatches, and
 * then unbinds the texture. Nothing is dispatched while ForceField is null.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class DistanceFieldTexture2d : IParticleBehaviour, IDisposable
    {
        public Texture2dReadView ForceField;
        public SharpDX.Direct3D11.SamplerState Sampler;
        public float Strength { set { bufferData.FieldStrength = value; } }
        /// <summary>
        /// The matrix is stored transposed, the usual step when passing a matrix to HLSL, since its
        /// constant buffers read matrices column-major by default.
        /// </summary>
        public Matrix Transform { set { bufferData.fieldTransform = Matrix.Transpose(value); } }
        public float MaxDistance { set { bufferData.MaxDist = value; } }
        public float Gamma { set { bufferData.FieldGamma = value; } }
        public bool Enabled { get; set; }
        public ParticleBehaviourKind Kind { get { return ParticleBehaviourKind.ForceField; } }
        

        private Direct3D11GraphicsDevice graphicsDevice;
        private DistanceForceFieldShaders shaders;

        /// <summary>
        /// The struct is uploaded as-is, so this field order defines the constant-buffer layout: a
        /// 64-byte matrix, then the 8-byte inverse size, then three floats.
        /// </summary>
        struct data
        {
            public Matrix fieldTransform;

            public Vector2 invTextureSize;

            public float FieldStrength;
            public float MaxDist;
            public float FieldGamma;
        }

        private data bufferData;
        private DynamicConstantBuffer cbuffer;


        public string Name { get { return "Distance Force Field 2d"; } }

        public BindingRequirements? BindingRequirements 
        { 
            get 
            {
                return new BindingRequirements(ParticleAttribute.Position, ParticleAttribute.Force, true); 
            } 
        }


        public DistanceFieldTexture2d(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DistanceForceFieldShaders>(SchaderCollectionStorage.Default);
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            if (ForceField == null) return;

            // The inverse size is recomputed on every call, so a resized texture is picked up. For
            // a 256x128 field this gives (1/256, 1/128) = (0.00390625, 0.0078125).
            bufferData.invTextureSize.X = 1.0f / ForceField.Size.Width;
            bufferData.invTextureSize.Y = 1.0f / ForceField.Size.Height;
            graphicsContext.SetComputeState(this.shaders.GetShader2d(behaviourContext.ApplyOnSelection));
            graphicsContext.WriteConstantBuffer<data>(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachTextureReadView(ForceField, behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);

            // When no sampler is set, the device's linear black-border preset is bound to sampler
            // slot 0 instead.
            if (Sampler != null)
                graphicsContext.ResourceBindings.AttachSampler(Sampler, 0, ResourceBindingStageFlags.Compute);
            else
            {
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearBlackBorder), 0, ResourceBindingStageFlags.Compute);
            }

            behaviourContext.DispatchAll(graphicsContext);

            // The texture is unbound from the read slot after the dispatch so it does not stay
            // attached to the compute stage.
            graphicsContext.ResourceBindings.DetachResourceReadView(behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            cbuffer.Dispose();
        }
    }

}
