/*
 * Runs a particle selector with its context as a queued command. Unlike
 * SelectionAutoAttachRenderCommand, it binds no particle attributes itself.
 */
using SeldaVik.Core.Collections;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public struct SelectionDirectRenderCommand : IGraphicsCommand
    {
        public ParticleSelectorContext Context;
        public IParticleSelector Selector;

        public string Name
        {
            get { return Selector.Name; }
        }

        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            Selector.Apply(graphicsContext, Context);
        }
    }
}
