/*
 * Adds a noise-based force to particles, reading Position and writing Force. Setter-only
 * properties fill a padded constant-buffer struct. Each Apply uploads that struct, binds the
 * NoiseForce shader that matches the selection flag and dispatches over the particles. The shader
 * collection and buffer come from the device in the constructor and are given back in Dispose.
 */
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class NoiseForce : IParticleBehaviour
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private NoiseForceShaders shaders;
        private data bufferData;
        private DynamicConstantBuffer cbuffer;
        
        public string Name { get { return "Noise Force Field"; } }

        /// <summary>
        /// Stored as CurlStrength in the uploaded struct.
        /// </summary>
        public SharpDX.Vector3 Strength { set { bufferData.CurlStrength = value; } }

        public SharpDX.Vector3 Frequency { set { bufferData.Frequency = value; } }

        public SharpDX.Vector3 Offset { set { bufferData.Offset = value; } }

        /// <summary>
        /// Shares the third 16-byte row with Offset.
        /// </summary>
        public float Epsilon { set { bufferData.Epsilon = value; } }

        public ParticleBehaviourKind Kind { get { return ParticleBehaviourKind.ForceField; } }
        public bool Enabled { get; set; }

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
        /// Each Vector3 is padded to a 16-byte row so the C# layout keeps HLSL constant-buffer
        /// packing. Frequency is at 0, CurlStrength at 16, Offset at 32 and Epsilon at 44, for 48
        /// bytes.
        /// </summary>
        struct data
        {
            public SharpDX.Vector3 Frequency;
            /// <summary>
            /// Padding only. Removing it would shift CurlStrength to byte 12, across a 16-byte
            /// boundary.
            /// </summary>
            public float _dummy;
            public SharpDX.Vector3 CurlStrength;
            public float _dummy2;
            public SharpDX.Vector3 Offset;
            public float Epsilon;
        }
         
        public NoiseForce(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<NoiseForceShaders>(SchaderCollectionStorage.Default);
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        /// <summary>
        /// Uploads whatever the setters last wrote, so properties left unset go to the shader as
        /// zero.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            graphicsContext.SetComputeState(shaders.GetShader(behaviourContext.ApplyOnSelection));
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            behaviourContext.DispatchAll(graphicsContext);
        }

        public void Dispose()
        {
            // Disposes the owned buffer before returning the shared collection.
            cbuffer.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
