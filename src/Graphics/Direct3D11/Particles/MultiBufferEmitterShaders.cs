/*
 * Holds the compute shader variants of the multi-buffer particle emitter and picks one from four
 * feature flags. Each field carries four bool macros and one fixed macro, so the position and
 * matrix sets differ only in LOCATION_AS_MATRIX. The two getters map the flags to an array index
 * in the same way, so both arrays must be indexed with one shared layout. The arrays are filled
 * through the descriptor attributes by the shader factory, and Dispose releases every entry of
 * both.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Graphics.Direct3D11;

    [ShaderCollection("Particles : multi buffer emitter",SchaderCollectionStorage.PreferIsolated)]
    public class MultiBufferEmitterShaders : IDisposable
    {
        /// <summary>
        /// Variants with locations read as positions (LOCATION_AS_MATRIX 0), indexed by the four
        /// bool macros listed here.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//MultiBufferEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("LOCATION_AS_MATRIX", "0")]
        private ComputeShaderResource[] cs_pos;

        /// <summary>
        /// Same macros as cs_pos, but with LOCATION_AS_MATRIX set to 1, so locations are read as
        /// matrices.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//MultiBufferEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("LOCATION_AS_MATRIX", "1")]
        private ComputeShaderResource[] cs_mat;

        /// <summary>
        /// Builds the index as a 4-bit number, weighting the flags 8, 4, 2, 1 in the order the
        /// macro attributes are declared; color plus size gives 8 + 2 = 10, and no flags gives 0,
        /// so indices run from 0 to 15.
        /// </summary>
        public ComputeShaderResource GetPositionEmitter(bool color, bool initialPosition, bool size, bool emitterId)
        {
            var index =color?8:0;
            if (initialPosition) { index += 4; }
            if (size) { index += 2; }
            if (emitterId) { index += 1; }
            return cs_pos[index];
            
        }

        /// <summary>
        /// Uses the same weighting as GetPositionEmitter, so a flag set selects the matching
        /// variant in both arrays.
        /// </summary>
        public ComputeShaderResource GetMatrixEmitter(bool color, bool initialPosition, bool size, bool emitterId)
        {
            var index = color ? 8 : 0;
            if (initialPosition) { index += 4; }
            if (size) { index += 2; }
            if (emitterId) { index += 1; }
            return cs_mat[index];

        }

        public void Dispose()
        {
            cs_pos.SafeDisposeAll();
            cs_mat.SafeDisposeAll();
        }
    }
}
