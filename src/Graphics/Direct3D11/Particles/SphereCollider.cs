/*
 * Bounces particles off a sphere using the shared ray-collider compute shaders. The Restitution
 * and Sphere setters only store values into a private struct. Apply uploads that struct to a
 * constant buffer at slot 0, sets the sphere shader and lets the collider context dispatch over
 * all particles. Changes made between Apply calls take effect at the next upload.
 */
using System;
using SeldaVik.Core.Graphics;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class SphereCollider : IParticleCollider, IDisposable
    {
        #region fields

        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private RayColliderShaders shaders;

        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        #endregion

        #region Methods

        #region IParticleCollider implementation

        /// <summary>
        /// Write-only; the value reaches the GPU only when Apply next uploads bufferData.
        /// </summary>
        public float Restitution
        {
            set { bufferData.Restitution = value; }
        }


        public BoundingSphere Sphere
        {
            set { bufferData.sphere = value; }
        }

        public string Name
        {
            get { return "Sphere"; }
        }


        public bool Enabled { get; set; }

        public SphereCollider(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<RayColliderShaders>();
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        /// <summary>
        /// The constant buffer is rewritten on every call, so the latest Sphere and Restitution are
        /// always the ones used.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleColliderContext colliderContext)
        {
            graphicsContext.SetComputeState(shaders.Sphere());
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0);
            colliderContext.DispatchAll(graphicsContext);
        }

        /// <summary>
        ///     Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // The shader collection is handed back to the factory with Release rather than
            // disposed here.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            cbuffer.Dispose();
        }

        #endregion

        #endregion

        /// <summary>
        /// Raw constant-buffer layout: the bounding sphere followed by the restitution factor.
        /// </summary>
        struct data
        {
            public BoundingSphere sphere;
            public float Restitution;
        }
    }
}
