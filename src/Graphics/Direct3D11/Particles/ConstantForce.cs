/*
 * Applies one constant force vector to the selected particles through a compute shader. The vector
 * sits in a constant buffer wrapper created for compute slot 0. Apply picks the shader for the
 * current selection mode, attaches that buffer and dispatches.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ConstantForce : IParticleBehaviour, IDisposable
    {
        /// <summary>
        /// The property is write-only. The value is stored in the buffer wrapper's Data, and the
        /// next Apply attaches that buffer for the shader.
        /// </summary>
        public Vector3 PositionForce { set { constantBuffer.Data = value; } }
        public bool Enabled { get; set; }
        public ParticleBehaviourKind Kind { get { return ParticleBehaviourKind.ForceField; } }

        readonly Direct3D11GraphicsDevice graphicsDevice;
        private ConstantForceShaders shaders;
        private DynamicConstantBufferWithData<Vector3> constantBuffer;


        public string Name { get { return "Constant Force"; } }

        public BindingRequirements? BindingRequirements 
        { 
            get 
            {
                return new BindingRequirements(ParticleAttribute.None, ParticleAttribute.Force, true); 
            } 
        }

        public ConstantForce(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ConstantForceShaders>(SchaderCollectionStorage.Default);
            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBufferWithData<Vector3>(0, ResourceBindingStageFlags.Compute);
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            graphicsContext.SetComputeState(shaders.GetPositionShader(behaviourContext.ApplyOnSelection));
            constantBuffer.AttachToDefaultSlot(graphicsContext);
            behaviourContext.DispatchAll(graphicsContext);
        }

        /// <summary>
        /// Returns the shader collection to the factory that created it, then disposes the constant
        /// buffer.
        /// </summary>
        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Utilities.SafeDispose(ref constantBuffer);
        }
    }
}
