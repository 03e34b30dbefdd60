/*
 * A behaviour reports whether it is enabled, its name, its kind and optional binding requirements.
 * It runs itself through Apply.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public interface IParticleBehaviour
    {
        bool Enabled { get; }
        string Name { get; }
        BindingRequirements? BindingRequirements { get; }
        ParticleBehaviourKind Kind { get; }
        void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext);
    }
}
