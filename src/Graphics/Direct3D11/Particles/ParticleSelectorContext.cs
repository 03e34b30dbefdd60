/*
 * Hands selectors the shared resource binder and a way to dispatch over every live particle, which
 * it delegates to the count handler. HasSelection is a flag: the particle system clears it each
 * frame and sets it once a selection has been written.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ParticleSelectorContext : IParticleSelectorContext
    {
        private readonly IParticleCountHandler particleCountHandler;
        private readonly ParticlesResourceBinder resourceBinder;

        public ParticleSelectorContext(IParticleCountHandler particleCountHandler, ParticlesResourceBinder resourceBinder)
        {
            this.particleCountHandler = particleCountHandler;
            this.resourceBinder = resourceBinder;
        }

        public ParticlesResourceBinder ResourceBinder => resourceBinder;

        public bool HasSelection { get; set; }

        public void DispatchAll(Direct3D11GraphicsContext graphicsContext)
        {
            particleCountHandler.DispatchAll(graphicsContext);
        }
    }
}
