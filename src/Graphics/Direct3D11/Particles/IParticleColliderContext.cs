/*
 * Supplies a collider with the resource binder and a dispatch over all particles.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public interface IParticleColliderContext
    {
        ParticlesResourceBinder ResourceBinder { get; }

        void DispatchAll(Direct3D11GraphicsContext graphicsContext);

    }
}
