/*
 * Adds a force sampled from a 2D texture to particle forces, reading Position and writing Force.
 * Strength and Transform write into a private struct, which Apply uploads on each call. Apply then
 * binds the 2D texture shader variant, the texture and a sampler, dispatches over the particles
 * and unbinds the texture slot. Shaders and the buffer come from the device in the constructor and
 * go back in Dispose.
 */
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ForceFieldTexture2d : IParticleBehaviour
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private TextureForceFieldShaders shaders;
        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        /// <summary>
        /// Attached at the context's StartReadSlot. Apply has no null check for it and always binds
        /// whatever is set.
        /// </summary>
        public Texture2dReadView ForceField;
        /// <summary>
        /// Optional. When it is null, the device's LinearBlackBorder preset is bound to sampler
        /// slot 0.
        /// </summary>
        public SharpDX.Direct3D11.SamplerState Sampler;

        public SharpDX.Vector2 Strength { set { bufferData.fieldStrength = value; } }
        /// <summary>
        /// Stored transposed, so fieldTransform should only be written through this setter.
        /// </summary>
        public SharpDX.Matrix Transform { set { bufferData.fieldTransform = SharpDX.Matrix.Transpose(value); } }

        public ParticleBehaviourKind Kind { get { return ParticleBehaviourKind.ForceField; } }
        public bool Enabled { get; set; }
        public string Name { get { return "Force Field 2d"; } }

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
        /// The upload is the 64-byte matrix followed by the strength pair at byte 64, 72 bytes in
        /// all.
        /// </summary>
        struct data
        {
            public SharpDX.Matrix fieldTransform;
            public SharpDX.Vector2 fieldStrength;
        }

        public ForceFieldTexture2d(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TextureForceFieldShaders>(SchaderCollectionStorage.Default);
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            // The 2D variant is chosen by the context's ApplyOnSelection flag.
            graphicsContext.SetComputeState(shaders.GetShader2d(behaviourContext.ApplyOnSelection));
            // The struct is uploaded on every call, so setter changes made between Apply calls are
            // sent with the next dispatch.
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
            // Detaches the slot the texture was bound to, after the dispatch.
            graphicsContext.ResourceBindings.DetachResourceReadView(behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            // Releases the shared collection through the factory and disposes only the buffer
            // owned here.
            cbuffer.Dispose();
        }
    }
}
