/*
 * Gathers the compute shader variants used for depth-based emission: a texture filter compiled for
 * integer and for normalized textures, a single count-setting shader, and a uniform buffer
 * emitter. The variants sit in flat arrays, and the getters turn their options into an array index
 * so callers never index the arrays themselves. Dispose releases every array and the single
 * shader.
 */
using System;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : depth emitter", SchaderCollectionStorage.PreferIsolated)]
    public class DepthEmitterShaders : IDisposable
    {
        /// <summary>
        /// GetFilter multiplies these values by two, so their order and the start at zero decide
        /// which compiled filter each comparer selects.
        /// </summary>
        public enum MaskComparer
        {
            None = 0,
            Equals,
            NotEquals,
            GreaterThan,
            LessThan
        }




        [ShaderDescriptor("/fx/particles/emitters//WorldTextureFilter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderEnumMacroRange("INDEX_FILTER_MODE", typeof(MaskComparer))]
        [ShaderBoolMacro("ENABLE_COLOR_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("FILTER_TEXTURE_TYPE", "0")]
        ComputeShaderResource[] filter_uint;

        [ShaderDescriptor("/fx/particles/emitters//WorldTextureFilter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderEnumMacroRange("INDEX_FILTER_MODE", typeof(MaskComparer))]
        [ShaderBoolMacro("ENABLE_COLOR_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("FILTER_TEXTURE_TYPE", "1")]
        ComputeShaderResource[] filter_unorm;


        [ShaderDescriptor("/fx/particles/emitters//SetEmitterCount.fx", "CS", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource setemittercount;


        [ShaderDescriptor("/fx/particles/emitters//UniformBufferEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "1")]
        [ShaderMacro("COUNT_MODE_RAW", "1")]
        [ShaderMacro("EMIT_COLOR_BUFFER", "1")]
        [ShaderMacro("USE_RANDOM_INDEX", "1")]
        ComputeShaderResource[] emitter;



        public ComputeShaderResource GetFilter(MaskComparer comparer, bool enableColor, bool isNormalized)
        {
            // Each comparer owns two neighbouring slots, first without and then with color; for
            // example LessThan (4) with color gives 4 * 2 + 1 = 9.
            int index = (int)comparer * 2;

            if (enableColor)
                index += 1;

            // Both filter arrays use the same slot layout, so the normalized flag only picks which
            // array to read.
            return isNormalized ? this.filter_unorm[index] : this.filter_uint[index];
        }

        public ComputeShaderResource GetEmitCountBuilder()
        {
            return this.setemittercount;
        }

        public ComputeShaderResource GetEmitter(bool allowInitial, bool emitterID)
        {
            // Emitter ID adds 2 and initial position adds 1, giving four slots: both off is 0,
            // initial position alone is 1, emitter ID alone is 2, both on is 3.
            int index = 0;

            if (emitterID)
                index += 2;

            if (allowInitial)
                index += 1;

            return this.emitter[index];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(this.emitter);
            Utilities.SafeDisposeAll(this.filter_uint);
            Utilities.SafeDisposeAll(this.filter_unorm);
            Utilities.SafeDispose(ref this.setemittercount);

        }
    }
}
