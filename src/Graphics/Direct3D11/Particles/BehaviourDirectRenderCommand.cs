/*
 * Wraps a particle behaviour and its context as a queued graphics command. Execute applies the
 * behaviour, and Name reports the behaviour's name.
 */
using SeldaVik.Core.Collections;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public struct BehaviourDirectRenderCommand : IGraphicsCommand
    {
        public ParticleBehaviourContext Context;
        public IParticleBehaviour Behaviour;

        public string Name
        {
            get { return Behaviour.Name; }
        }

        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            Behaviour.Apply(graphicsContext, Context);
        }
    }
}
