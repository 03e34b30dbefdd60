/*
 * Wraps a particle collider and its context as a queued graphics command. Execute applies the
 * collider, and Name reports the collider's name.
 */
using SeldaVik.Core.Collections;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public struct ColliderRenderCommand : IGraphicsCommand
    {
        public ParticleColliderContext Context;
        public IParticleCollider Collider;

        public string Name
        {
            get { return Collider.Name; }
        }

        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            Collider.Apply(graphicsContext, Context);
        }
    }
}
