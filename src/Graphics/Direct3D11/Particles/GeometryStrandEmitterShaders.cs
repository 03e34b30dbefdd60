/*
 * Offers compute-shader variants of the strand emitter effect, all compiled with MODEL_HAS_NORMALS
 * set to 1. There are two getters: one for fetching from texture coordinates and one without. Each
 * getter packs its flags into a binary index whose bit weights follow the order of the matching
 * field's bool macros, first listed highest. The textured getter takes no color flag because its
 * field fixes color on. Dispose passes both arrays to Utilities.SafeDisposeAll.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;

    [ShaderCollection("Particles : geometry strand emitter", SchaderCollectionStorage.PreferIsolated)]
    public class GeometryStrandEmitterShaders : IDisposable
    {
        /// <summary>
        /// Five flags, weighted emitterID 16, color 8, initial 4, mass 2 and randomize 1, give 32
        /// indexes.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//GeometryStrandEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("MODEL_HAS_NORMALS", "1")]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_MASS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("RANDOMIZE_INDEX", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] normalsFetch;

        /// <summary>
        /// Four flags, weighted emitterID 8, initial 4, mass 2 and randomize 1, give indexes 0 to
        /// 15.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//GeometryStrandEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("MODEL_HAS_NORMALS", "1")]
        [ShaderMacro("MODEL_HAS_TEXCOORD", "1")]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "1")]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_MASS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("RANDOMIZE_INDEX", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] normalsTextureFetch;

        public ComputeShaderResource GetEmitterFetchTexture(bool initial,
            bool emitterID, 
            bool mass,
            bool randomize)
        {
            // Example: initial and randomize give 4 + 1 = 5.
            var index = 0
                + (emitterID ? 8 : 0)
                + (initial ? 4 : 0) 
                + (mass ? 2 : 0)
                + (randomize ? 1 : 0);

            return this.normalsTextureFetch[index];
        }

        public ComputeShaderResource GetEmitter(bool initial,
            bool color, bool mass, bool emitterID, bool randomize)
        {
            // Example: color and mass give 8 + 2 = 10, and all five flags set give 31.
            var index = 0
                + (emitterID ? 16 : 0)
                + (color ? 8 : 0)
                + (initial ? 4 : 0)
                + (mass ? 2 : 0)
                + (randomize ? 1 : 0);

            return this.normalsFetch[index];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(this.normalsFetch);
            Utilities.SafeDisposeAll(this.normalsTextureFetch);
        }
    }
}
