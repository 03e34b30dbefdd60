/*
 * Keeps a particle count and drives work from it. It resets the count per counter or per frame,
 * attaches to a context, reports fullness, and dispatches or draws over all particles or only
 * emitted ones. It can also copy the emitted count into a buffer at an offset. It is IDisposable,
 * so its owner must dispose it.
 */
using System;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public interface IParticleCountHandler : IDisposable
    {
        bool IsFull { get; }

        /// <summary>
        /// Used by emitters to get data to bind during PSO
        /// </summary>
        /// <param name="graphicsContext"></param>
        /// <returns></returns>
        ParticleEmitData GetEmitData(Direct3D11GraphicsContext graphicsContext);

        void ResetCounter(Direct3D11GraphicsContext graphicsContext);

        void ResetFrame(Direct3D11GraphicsContext graphicsContext);

        void Attach(Direct3D11GraphicsContext graphicsContext);

        void DispatchAll(Direct3D11GraphicsContext graphicsContext);

        void DispatchEmitted(Direct3D11GraphicsContext graphicsContext);

        void DrawPoints(Direct3D11GraphicsContext graphicsContext);

        void DrawGeometry(Direct3D11GraphicsContext graphicsContext, Geometry geometry);

        void CopyEmitCount(Direct3D11GraphicsContext graphicsContext, Buffer destinationBuffer, int destinationOffset);

        /// <summary>
        /// Provides the emitted-only dispatch as a Dispatcher object, instead of issuing it
        /// directly as DispatchEmitted does.
        /// </summary>
        Dispatcher GetDispatcherForEmitted();

    }
}
