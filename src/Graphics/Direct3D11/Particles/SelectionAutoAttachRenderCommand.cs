/*
 * Runs a particle selector as a queued command. It first binds the particle attributes the
 * selector declares it reads and writes, then releases those bindings afterwards.
 */
using SeldaVik.Core.Collections;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public struct SelectionAutoAttachRenderCommand : IGraphicsCommand
    {
        public ParticleSelectorContext Context;
        public IParticleSelector Selector;
        public ParticlesResourceBinder ResourceBinder;

        public string Name
        {
            get { return Selector.Name; }
        }

        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            // BindingRequirements.Value throws if the selector returns null, so only selectors
            // that declare requirements can be used here.
            var readResult = ResourceBinder.BindForRead(graphicsContext, Selector.BindingRequirements.Value.ReadResources, 0);
            var writeResult = ResourceBinder.BindForWrite(graphicsContext, Selector.BindingRequirements.Value.WriteResources, 0);
            Selector.Apply(graphicsContext, Context);
            // The bindings are released only after Apply has dispatched.
            readResult.Dispose();
            writeResult.Dispose();
        }
    }
}
