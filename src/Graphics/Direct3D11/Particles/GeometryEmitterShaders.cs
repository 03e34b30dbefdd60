/*
 * Holds the compiled compute-shader variants of the geometry vertex emitter effect and hands out
 * one per call, chosen from boolean feature flags. GetEmitter first branches on readnormals and
 * fetchTexture to pick one of four variant arrays. It then packs the remaining flags into a binary
 * index for that array. In every field, the index bit weights follow the order of that field's
 * bool macros, with the first listed taking the highest bit. Dispose passes all four arrays to
 * Utilities.SafeDisposeAll.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;

    [ShaderCollection("Particles : geometry vertex emitter", SchaderCollectionStorage.PreferIsolated)]
    public class GeometryEmitterShaders : IDisposable
    {
        /// <summary>
        /// Variants for models with neither normals nor texture coordinates. The weights are
        /// emitterID 8, initial 4, color 2 and randomize 1, so the index runs from 0 to 15.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//GeometryEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("RANDOMIZE_INDEX", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] noNormalsNoTexture;

        /// <summary>
        /// The texture-coordinate variants fix PARTICLE_ENABLE_COLOR to 1. That is why GetEmitter
        /// ignores color on this path, leaving three flags and indexes 0 to 7.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//GeometryEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("MODEL_HAS_TEXCOORD", "1")]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "1")]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("RANDOMIZE_INDEX", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] NoNormalsHasTexture;

        /// <summary>
        /// PARTICLE_ENABLE_NORMALS is listed first, so writeNormals takes the top bit (16) and the
        /// index reaches 31.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//GeometryEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("MODEL_HAS_NORMALS", "1")]
        [ShaderBoolMacro("PARTICLE_ENABLE_NORMALS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("RANDOMIZE_INDEX", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] HasNormalsNoTexture;

        /// <summary>
        /// Normals and texture coordinates with color fixed on. Four flags give indexes 0 to 15.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//GeometryEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("MODEL_HAS_NORMALS", "1")]
        [ShaderMacro("MODEL_HAS_TEXCOORD", "1")]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "1")]
        [ShaderBoolMacro("PARTICLE_ENABLE_NORMALS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("RANDOMIZE_INDEX", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] NormalsAndTextureFetch;

        /// <summary>
        /// Flags an array does not vary on are dropped. writeNormals counts only when readnormals
        /// is set, and color counts only when fetchTexture is clear.
        /// </summary>
        public ComputeShaderResource GetEmitter(
            bool initial,
            bool color, 
            bool readnormals, bool writeNormals,
            bool fetchTexture, bool emitterID, bool randomize)
        {
            if (readnormals)
            {
                if (fetchTexture)
                {
                    // Example: writeNormals and initial set, with the rest clear, give 8 + 2 = 10.
                    var index = 0
                        + (writeNormals ? 8 : 0)
                        + (emitterID ? 4 : 0)
                        + (initial ? 2 : 0)
                        + (randomize ? 1 : 0);

                    return this.NormalsAndTextureFetch[index];
                }

                // Five flags here. For example, emitterID and color alone give 8 + 2 = 10, and all
                // five set give 31.
                var index2 = 0
                    + (writeNormals ? 16 : 0)
                    + (emitterID ? 8 : 0)
                    + (initial ? 4 : 0)
                    + (color ? 2 : 0)
                    + (randomize ? 1 : 0);

                return this.HasNormalsNoTexture[index2];
            }

            if (fetchTexture)
            {
                var index = 0
                    + (emitterID ? 4 : 0)
                    + (initial ? 2 : 0)
                    + (randomize ? 1 : 0);

                return this.NoNormalsHasTexture[index];
            }

            // Fallback when neither normals nor a texture fetch is requested; writeNormals has no
            // effect here.
            var index3 = 0
                + (emitterID ? 8 : 0)
                + (initial ? 4 : 0)
                + (color ? 2 : 0)
                + (randomize ? 1 : 0);

            return this.noNormalsNoTexture[index3];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(this.HasNormalsNoTexture);
            Utilities.SafeDisposeAll(this.NoNormalsHasTexture);
            Utilities.SafeDisposeAll(this.noNormalsNoTexture);
            Utilities.SafeDisposeAll(this.NormalsAndTextureFetch);
        }
    }
}
