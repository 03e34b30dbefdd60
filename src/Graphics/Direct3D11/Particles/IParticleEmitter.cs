/*
 * A named emitter that runs against a graphics context and an emitter context and returns its
 * result.
 */
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public interface IParticleEmitter
    {
        string Name { get; }
        ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext);
    }
}
