/*
 * Groups five compute shaders from one particle count-buffer effect into a shader collection. Each
 * field is tied to an entry point by its ShaderDescriptor attribute, the accessor methods hand
 * those fields out, and Dispose disposes all five.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// This collection requests PreferIsolated storage, whereas the force behaviours in this
    /// namespace create their collections with Default storage.
    /// </summary>
    [ShaderCollection("Particles : count buffers", SchaderCollectionStorage.PreferIsolated)]
    public class CounterShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles//ParticleCountBuffer.fx", "CS_Reset", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource reset;

        [ShaderDescriptor("/fx/particles//ParticleCountBuffer.fx", "CS_ResetCounter", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource resetCounter;

        [ShaderDescriptor("/fx/particles//ParticleCountBuffer.fx", "CS_ResetFrame", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource resetFrame;

        [ShaderDescriptor("/fx/particles//ParticleCountBuffer.fx", "CS_UpdateEmitCounter", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource updateCounter;

        [ShaderDescriptor("/fx/particles//ParticleCountBuffer.fx", "CS_UpdateEmitCounterBuffer", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource updateCounterBuffer;

        public void Dispose()
        {
            Utilities.SafeDispose(ref reset);
            Utilities.SafeDispose(ref resetCounter);
            Utilities.SafeDispose(ref resetFrame);
            Utilities.SafeDispose(ref updateCounter);
            Utilities.SafeDispose(ref updateCounterBuffer);
        }

        public ComputeShaderResource Reset() { return reset; }
        public ComputeShaderResource ResetCounter() { return resetCounter; }
        public ComputeShaderResource ResetFrame() { return resetFrame; }
        /// <summary>
        /// Chooses between two entry points for the same step: true returns the
        /// CS_UpdateEmitCounterBuffer shader and false returns CS_UpdateEmitCounter.
        /// </summary>
        public ComputeShaderResource UpdateCounter(bool rawBuffer) { return rawBuffer ? updateCounterBuffer : updateCounter; }
    }
}
