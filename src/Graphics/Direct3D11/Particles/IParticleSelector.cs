/*
 * A named, switchable particle selection step with optional binding requirements, applied against
 * a selector context on a graphics context.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public interface IParticleSelector
    {
        bool Enabled { get; }

        string Name { get; }

        BindingRequirements? BindingRequirements { get; }

        void Apply(Direct3D11GraphicsContext graphicsContext, IParticleSelectorContext selectorContext);
    }
}
