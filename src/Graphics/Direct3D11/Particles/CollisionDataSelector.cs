/*
 * Selects particles by their collision data on the GPU: whether they have collided, and optionally
 * how their collision count compares with ReferenceValue. Apply chooses between the shader family
 * without a count test and the one with it. HasColliderTestMode, CollisionCountTestMode and the
 * context's HasSelection index the variant. It then uploads the constant buffer, binds it at
 * compute slot 0 and dispatches over all particles.
 */
using System;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class CollisionDataSelector : IParticleSelector, IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;

        CollisionDataSelectorShaders shaders;
 
        struct data
        {
            public int referenceValue;
        }

        // data
        data bufferData;
        DynamicConstantBuffer cbuffer;
        /// <summary>
        /// When false, CollisionCountTestMode does not affect which shader runs, though
        /// ReferenceValue is still uploaded.
        /// </summary>
        public bool EnableCollisionCountTest;
        /// <summary>
        /// Write-only. The value is stored in bufferData until the next Apply uploads it.
        /// </summary>
        public int ReferenceValue
        {
            set { bufferData.referenceValue = value; }
        }

        // IParticleSelector
        public bool Enabled
        {
            get; set;
        }
        public string Name
        {
            get { return "Collision Data"; }
        }
        /// <summary>
        /// Reads only the CollisionData attribute and writes none.
        /// </summary>
        public BindingRequirements? BindingRequirements
        {
            get { return new BindingRequirements(ParticleAttribute.CollisionData, ParticleAttribute.None, true); }
        }


        // settings
        public CollisionDataSelectorShaders.HasCollidedTest HasColliderTestMode = CollisionDataSelectorShaders.HasCollidedTest.No;
        /// <summary>
        /// Defaults to GreaterThan, while HasColliderTestMode defaults to No. This mode is used
        /// only when EnableCollisionCountTest is true.
        /// </summary>
        public CollisionDataSelectorShaders.CollisionCountCompare CollisionCountTestMode = CollisionDataSelectorShaders.CollisionCountCompare.GreaterThan;
        
        public CollisionDataSelector(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<CollisionDataSelectorShaders>();

            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleSelectorContext selectorContext)
        {
            if (!EnableCollisionCountTest)
                graphicsContext.SetComputeState(shaders.GetShaderWithoutCount(selectorContext.HasSelection, HasColliderTestMode));
            else
                graphicsContext.SetComputeState(shaders.GetShaderWithCount(selectorContext.HasSelection, HasColliderTestMode, CollisionCountTestMode));

            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            selectorContext.DispatchAll(graphicsContext);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            cbuffer.Dispose();
        }
    }
}
