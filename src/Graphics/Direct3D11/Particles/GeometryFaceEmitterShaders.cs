/*
 * Selects one compute-shader variant of the geometry face emitter effect from boolean flags.
 * Whether normals are read and whether a texture is fetched decide which of four arrays is used.
 * The other flags are packed into a binary index whose bit weights follow the order of the chosen
 * field's bool macros, first listed highest. This emitter takes no randomize flag. Dispose passes
 * all four arrays to Utilities.SafeDisposeAll.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;

    [ShaderCollection("Particles : geometry face emitter", SchaderCollectionStorage.PreferIsolated)]
    public class GeometryFaceEmitterShaders : IDisposable
    {
        /// <summary>
        /// Three flags, weighted emitterID 4, initial 2 and color 1, give indexes 0 to 7.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//GeometryFaceEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] basic;        

        /// <summary>
        /// Color is fixed on here, leaving emitterID (2) and initial (1), so indexes run 0 to 3.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//GeometryFaceEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("MODEL_HAS_TEXCOORD", "1")]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "1")]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] colorFetch;
        
        /// <summary>
        /// PARTICLE_ENABLE_NORMALS sits between initial and color, so writeNormals weighs 2 and
        /// color weighs 1.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//GeometryFaceEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("MODEL_HAS_NORMALS", "1")]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_NORMALS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] normalsFetch;

        [ShaderDescriptor("/fx/particles/emitters//GeometryFaceEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("MODEL_HAS_NORMALS", "1")]
        [ShaderMacro("MODEL_HAS_TEXCOORD", "1")]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "1")]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_NORMALS", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] normalsTextureFetch;

        /// <summary>
        /// writeNormals counts only when readnormals is set. color counts only when fetchTexture is
        /// clear, because the textured fields fix color on.
        /// </summary>
        public ComputeShaderResource GetEmitter(
            bool initial,
            bool color,
                bool readnormals, bool writeNormals,
            bool fetchTexture, bool emitterID)
        {
            if (readnormals)
            {
                if (fetchTexture)
                {
                    // Example: emitterID and writeNormals give 4 + 1 = 5.
                    var index = 0
                        + (emitterID ? 4 : 0)
                        + (initial ? 2 : 0)
                        + (writeNormals ? 1 : 0);

                    return this.normalsTextureFetch[index];
                }

                // writeNormals weighs 2 here but 1 in the textured branch. Each branch tracks its
                // own field's macro order rather than a shared scheme. Example: initial and color
                // give 4 + 1 = 5.
                var index2 = 0
                    + (emitterID ? 8 : 0)
                    + (initial ? 4 : 0)
                    + (writeNormals ? 2 : 0)
                    + (color ? 1 : 0);

                return this.normalsFetch[index2];
            }

            if (fetchTexture)
            {
                // Example: initial alone gives index 1; emitterID alone gives 2.
                var index = 0
                    + (emitterID ? 2 : 0)
                    + (initial ? 1 : 0);

                return this.colorFetch[index];
            }

            var index3 = 0
                + (emitterID ? 4 : 0)
                + (initial ? 2 : 0)
                + (color ? 1 : 0);

            return this.basic[index3];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(this.basic);
            Utilities.SafeDisposeAll(this.colorFetch);
            Utilities.SafeDisposeAll(this.normalsFetch);
            Utilities.SafeDisposeAll(this.normalsTextureFetch);
        }
    }
}
