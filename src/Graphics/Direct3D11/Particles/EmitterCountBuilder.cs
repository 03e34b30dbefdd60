using System;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Runs a one-thread compute pass that writes emit counts for a later pass into a raw buffer at
    /// write slot 0.
    /// </summary>
    public class EmitterCountBuilder : IDisposable
    {
        private DynamicConstantBuffer constantBuffer;
        private cbData data;

        public EmitterCountBuilder(Direct3D11GraphicsDevice graphicsDevice)
        {
            constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();
        }


        /// <summary>
        ///     Apply the Emitter Count Builder shader.
        ///     Warning: Binds is expected constant buffer and write buffer at slot 0.
        ///              Releases the write buffer via DetachWriteViewCompute.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, uint maxEmitCount, float emitCoverage, uint groupSize, RawBufferWriteView writeView)
        {
            data.EmitCoverage = emitCoverage;
            data.maxEmitCount = maxEmitCount;
            data.ThreadGroupSize = groupSize;

            graphicsContext.WriteConstantBuffer(constantBuffer, ref data);
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0);

            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(writeView, 0);
            // A single group is enough because the shader writes only a few values.
            graphicsContext.DispatchX(1, 1);
            // Detached so that the buffer can be read later as indirect arguments or a shader
            // input.
            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
        }

        /// <summary>
        ///     Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            constantBuffer.Dispose();
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public struct cbData
        {
            public uint maxEmitCount;

            public float EmitCoverage;
            public uint ThreadGroupSize;

        }
    }
}
