/*
 * A collider reports whether it is enabled and its name, and runs through Apply.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public interface IParticleCollider
    {
        bool Enabled { get; }
        string Name { get; }
        void Apply(Direct3D11GraphicsContext graphicsContext, IParticleColliderContext colliderContext);

    }
}
