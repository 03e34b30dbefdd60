/*
 * Exposes two arrays of compiled variants of the same buffer emitter compute shader, one built
 * with the color macro and one without, each covering the off and on states of the initial
 * position macro. Each getter turns its flag into index 1 when true and 0 when false, and Dispose
 * releases both arrays together.
 */
using System;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : buffer emitter", SchaderCollectionStorage.PreferIsolated)]
    public class BufferEmitterShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles/emitters//BufferEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] simplePosition;

        [ShaderDescriptor("/fx/particles/emitters//BufferEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "1")]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] positionColor;




        public ComputeShaderResource GetPositionEmitter(bool allowInitial) { return this.simplePosition[allowInitial ? 1 : 0]; }
        public ComputeShaderResource GetPositionColorEmitter(bool allowInitial) { return this.positionColor[allowInitial ? 1 : 0]; }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(this.simplePosition);
            Utilities.SafeDisposeAll(this.positionColor);
        }
    }
}
