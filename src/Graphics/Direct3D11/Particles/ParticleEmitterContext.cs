/*
 * Carries what a particle emitter needs: the shared resource binder and the frame's delta time,
 * which callers set before emitting.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ParticleEmitterContext
    {
        private readonly IParticleCountHandler particleCountHandler;
        private readonly ParticlesResourceBinder resourceBinder;

        public ParticleEmitterContext(IParticleCountHandler particleCountHandler, ParticlesResourceBinder resourceBinder)
        {
            this.particleCountHandler = particleCountHandler;
            this.resourceBinder = resourceBinder;
        }

        public float DeltaTime { get; set; }

        public ParticlesResourceBinder ResourceBinder => resourceBinder;

    }
}
