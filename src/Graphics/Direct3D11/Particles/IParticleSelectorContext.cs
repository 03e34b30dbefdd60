/*
 * Gives selectors a resource binder, reports whether a selection exists, and dispatches all queued
 * work.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public interface IParticleSelectorContext
    {
        ParticlesResourceBinder ResourceBinder { get; }

        bool HasSelection { get; }

        void DispatchAll(Direct3D11GraphicsContext graphicsContext);
    }
}
