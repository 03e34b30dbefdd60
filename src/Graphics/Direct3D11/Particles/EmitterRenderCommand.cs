/*
 * Packs an emitter with its context and result handler, so a queued command can run the emission
 * and pass its outcome to the handler.
 */
using SeldaVik.Core.Collections;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public struct EmitterRenderCommand : IGraphicsCommand
    {
        public ParticleEmitterContext Context;
        public IParticleEmitter Emitter;
        public IParticleEmitterResultHandler ResultHandler;

        public string Name
        {
            get { return Emitter.Name; }
        }

        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            // Emit runs first, and the result it returns is then handed to ResultHandler on the
            // same graphics context.
            Emitter.Emit(graphicsContext, Context).Handle(graphicsContext, ResultHandler);
        }
    }
}
