/*
 * Receives an emitter's outcome through one of four callbacks: the emitter did not run, a fixed
 * element count, a writable structured buffer view, or a raw buffer with an offset.
 */
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public interface IParticleEmitterResultHandler
    {
        void HandleDidNotRun(Direct3D11GraphicsContext context);

        void HandleStaticResult(Direct3D11GraphicsContext context, uint elementCount);

        void HandleUavResult(Direct3D11GraphicsContext context, StructuredBufferWriteView uav);

        void HandleBuffer(Direct3D11GraphicsContext context, Buffer buffer, int offset);
    }
}
