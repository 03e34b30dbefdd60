/*
 * Advances particles by one time step, given the behaviour context and the list of currently
 * enabled colliders.
 */
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public interface IParticleIntegrator
    {
        void Integrate(Direct3D11GraphicsContext graphicsContext, ParticleBehaviourContext behaviourContext, List<IParticleCollider> enabledColliders, float deltaTime);
    }
}
