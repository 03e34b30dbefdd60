/*
 * Groups the compute shaders for slice emission. These are a filter shader, a shader loaded from
 * the set-emitter-count effect, and four variants of the uniform buffer emitter. GetFilter and
 * GetEmitCountBuilder return their single shader as is. GetEmitter indexes the variant array by
 * emitterID and allowInitial.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using SharpDX.Direct3D11;

    [ShaderCollection("Particles : geometry slice emitter", SchaderCollectionStorage.PreferIsolated)]
    public class GeometrySliceEmitterShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles/emitters//GeometryFilter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        ComputeShader filter;
        [ShaderDescriptor("/fx/particles/emitters//SetEmitterCount.fx", "CS", ShaderByteCodeType.ComputeShader)]
        ComputeShader setemittercount;

        /// <summary>
        /// Color, raw count mode, color buffer emission and random index are fixed on. Only
        /// emitterID (2) and initial position (1) vary, giving indexes 0 to 3.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//UniformBufferEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "1")]
        [ShaderMacro("COUNT_MODE_RAW", "1")]
        [ShaderMacro("EMIT_COLOR_BUFFER", "1")]
        [ShaderMacro("USE_RANDOM_INDEX", "1")]
        ComputeShader[] emitter;
        
        public ComputeShader GetFilter()
        {
            return this.filter;
        }

        public ComputeShader GetEmitCountBuilder()
        {
            return this.setemittercount;
        }

        public ComputeShader GetEmitter(
            bool allowInitial, bool emitterID)
        {

            // Example: emitterID without allowInitial gives index 2; both set give 3.
            var index = 0
                + (emitterID ? 2 : 0)
                + (allowInitial ? 1 : 0);

            return this.emitter[index];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(this.emitter);            
        }
    }
}
