/*
 * Applies a randomised force to particles through a compute shader. The constructor builds a fixed
 * table of 65536 random vectors once. Each Apply uploads the strength plus a fresh random start
 * offset into that table, binds the table and dispatches over the particles. Because the offset
 * changes on every call, successive applications can draw on different parts of the same table.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class BrownianForce : IParticleBehaviour, IDisposable
    {
        public bool Enabled { get; set; }
        public ParticleBehaviourKind Kind { get { return ParticleBehaviourKind.ForceField; } }
        
        private Random randomGenerator = new Random();

        private Direct3D11GraphicsDevice graphicsDevice;
        private BrownianForceShaders shaders;

        public Vector3 Strength;

        /// <summary>
        /// The struct is copied whole into the constant buffer, so its field order and types set
        /// the byte layout the compute shader reads: 12 bytes of strength, then the offset, then
        /// the count.
        /// </summary>
        struct data
        {
            public Vector3 Strength;
            public int RandomOffset;
            public int RandomCount;
        }

        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        private StructuredBufferReadView randomBufferView;


        public string Name { get { return "Brownian Force"; } }

        public BindingRequirements? BindingRequirements 
        { 
            get 
            {
                return new BindingRequirements(ParticleAttribute.None, ParticleAttribute.Force, true); 
            } 
        }


        public BrownianForce(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BrownianForceShaders>(SchaderCollectionStorage.Default);
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();

            Vector3[] randomData = RandomGenerator.GenerateVector3(65536, 10, 1.0f);
            // The using block disposes the buffer object right after the read view is taken. Only
            // the view is kept, and it is disposed in Dispose.
            using (ImmutableStructuredBuffer buf = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<Vector3>(randomData, randomData.Length))
            {
                randomBufferView = buf.AcquireReadView();
            }
            // RandomCount stays fixed at the table length, 65536, for every later upload.
            bufferData.RandomCount = randomData.Length;
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            bufferData.Strength = Strength;
            // Random.Next(65536) returns 0 to 65535, which is always a valid start index into the
            // 65536-entry table.
            bufferData.RandomOffset = randomGenerator.Next(65536);
            graphicsContext.SetComputeState(shaders.GetShader(behaviourContext.ApplyOnSelection));
            
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            graphicsContext.ResourceBindings.AttachBufferReadView(randomBufferView, behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);

            behaviourContext.DispatchAll(graphicsContext);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Utilities.SafeDispose(ref randomBufferView);
            Utilities.SafeDispose(ref cbuffer);
        }
    }
}
