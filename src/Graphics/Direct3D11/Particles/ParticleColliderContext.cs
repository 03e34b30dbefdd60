/*
 * Runs particle collision passes on the GPU, writing per-particle results into a collision buffer
 * that others read through ReadView. The constructor creates that buffer with room for
 * maxParticles entries of 20 bytes and an 8-byte constant buffer for the settings. SetSettings
 * writes delta time and march iterations into the constant buffer and binds it for compute.
 * DispatchAll binds position and velocity for reading, binds the collision write view, dispatches
 * over all particles through the count handler, then unbinds both.
 */
using System;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ParticleColliderContext : IParticleColliderContext, IDisposable
    {
        /// <summary>
        /// Layout of the constant buffer: a 4-byte float and a 4-byte int, giving the 8 bytes
        /// passed to CreateDynamicConstantBuffer.
        /// </summary>
        private struct ColliderSettings
        {
            public float deltaTime;

            public int MaxMarchIterations;
        }

        private readonly IParticleCountHandler particleCountHandler;
        private readonly ParticlesResourceBinder resourceBinder;

        private StructuredBufferReadView collisionBufferReadView;
        private StructuredBufferWriteView collisionBufferWriteView;

        private DynamicConstantBuffer colliderBuffer;

        public ParticleColliderContext(Direct3D11GraphicsDevice graphicsDevice,
            int maxParticles,
            IParticleCountHandler particleCountHandler,
            ParticlesResourceBinder resourceBinder)
        {
            this.particleCountHandler = particleCountHandler;
            this.resourceBinder = resourceBinder;

            // Only the read and write views are kept; the buffer object itself is disposed as soon
            // as they are acquired.
            using (var collisionBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(maxParticles, 20))
            {
                collisionBufferReadView = collisionBuffer.AcquireReadView();
                collisionBufferWriteView = collisionBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Default);
            }

            colliderBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer(8);
        }

        public StructuredBufferReadView ReadView => collisionBufferReadView;

        public ParticlesResourceBinder ResourceBinder => resourceBinder;

        public void SetSettings(Direct3D11GraphicsContext graphicsContext, float deltaTime, int maxMarchIterations)
        {
            ColliderSettings cs;

            cs.deltaTime = deltaTime;
            cs.MaxMarchIterations = maxMarchIterations;

            // The settings are written before the buffer is attached, so a dispatch after this
            // call sees the new values.
            graphicsContext.WriteConstantBuffer(colliderBuffer, ref cs);

            graphicsContext.ResourceBindings.AttachConstantBuffer(colliderBuffer,
                Consts.CollisionSettingsConstantBufferSlot,
                ResourceBindingStageFlags.Compute);
        }

        public void DispatchAll(Direct3D11GraphicsContext graphicsContext)
        {
            // Binds the two attributes from slot 0 and keeps the bind result so it can be disposed
            // after the dispatch.
            var particleBind = resourceBinder.BindForRead(graphicsContext, ParticleAttribute.Position | ParticleAttribute.Velocity, 0);

            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(collisionBufferWriteView, Consts.CollisionBufferWriteSlot, 0);

            particleCountHandler.DispatchAll(graphicsContext);

            // The write slot is detached before the particle bind is disposed, reversing the order
            // of binding.
            graphicsContext.ResourceBindings.DetachWriteViewCompute(Consts.CollisionBufferWriteSlot);

            particleBind.Dispose();
        }

        /// <summary>
        /// Same dispatch as DispatchAll but binds no particle attributes itself, so whatever
        /// attributes are already bound are used.
        /// </summary>
        public void DispatchForIntegration(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(collisionBufferWriteView, Consts.CollisionBufferWriteSlot, 0);

            particleCountHandler.DispatchAll(graphicsContext);

            graphicsContext.ResourceBindings.DetachWriteViewCompute(Consts.CollisionBufferWriteSlot);
        }

        /// <summary>
        /// Releases both views and the settings constant buffer.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref collisionBufferWriteView);
            Utilities.SafeDispose(ref collisionBufferReadView);
            Utilities.SafeDispose(ref colliderBuffer);
        }
    }
}
