/*
 * Gives a behaviour what it needs to run: the particle limit, a selection switch, the resource
 * binder, the count handler, the first read and write slots, and dispatch over all particles or
 * only emitted ones.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public interface IParticleBehaviourContext
    {
        bool ApplyOnSelection { get; }

        int MaxParticleCount { get; }

        ParticlesResourceBinder ResourceBinder { get; }

        IParticleCountHandler CountHandler { get; }

        int StartReadSlot { get; }

        int StartWriteSlot { get; }

        void DispatchAll(Direct3D11GraphicsContext graphicsContext);

        void DispatchEmitted(Direct3D11GraphicsContext graphicsContext);
    }
}
