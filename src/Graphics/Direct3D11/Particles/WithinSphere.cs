/*
 * Selects particles whose position lies within a sphere in a GPU compute pass. The Sphere setter
 * stores the bounds in bufferData. Apply sets the shader variant that matches the context's
 * HasSelection, uploads the sphere to a dynamic constant buffer bound at compute slot 0 and
 * dispatches over all particles.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Collections;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class WithinSphere : IParticleSelector, IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;

        WithinSphereShaders shaders;

        /// <summary>
        /// Holds a SharpDX BoundingSphere, a center and a radius, as the constant buffer contents
        /// uploaded in Apply.
        /// </summary>
        struct data
        {
            public SharpDX.BoundingSphere sphere;
        }

        // data
        data bufferData;
        DynamicConstantBuffer cbuffer;

        /// <summary>
        /// Write-only. The sphere reaches the GPU only on the next Apply.
        /// </summary>
        public SharpDX.BoundingSphere Sphere
        {
            set { bufferData.sphere = value; }
        }

        // IParticleSelector
        public string Name
        {
            get { return "Within Sphere"; }
        }
        public bool Enabled
        {
            get; set;
        }
        /// <summary>
        /// Reads only the Position attribute and writes none.
        /// </summary>
        public BindingRequirements? BindingRequirements
        {
            get { return new BindingRequirements(ParticleAttribute.Position, ParticleAttribute.None, true); }
        }


        public WithinSphere(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<WithinSphereShaders>();

            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleSelectorContext selectorContext)
        {
            graphicsContext.SetComputeState(shaders.GetShader(selectorContext.HasSelection));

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
