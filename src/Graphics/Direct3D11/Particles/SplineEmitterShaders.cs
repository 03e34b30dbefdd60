/*
 * Keeps two sets of spline emitter compute-shader variants, one compiled with
 * PARTICLE_UV_PER_SPLINE, and returns one variant per call. GetEmitter and GetEmitterPerSpline
 * build the same three-bit index from emitterID, initial and color. They differ only in which
 * array they read, so any change to the flag weights must be made in both. Dispose passes both
 * arrays to Utilities.SafeDisposeAll.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;

    [ShaderCollection("Particles : spline emitter", SchaderCollectionStorage.PreferIsolated)]
    public class SplineEmitterShaders : IDisposable
    {
        /// <summary>
        /// The bool macros, in order emitterID, initial and color, map to weights 4, 2 and 1,
        /// giving indexes 0 to 7. The per-spline field below uses the same order.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//SplineEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] emit;

        [ShaderDescriptor("/fx/particles/emitters//SplineEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("PARTICLE_UV_PER_SPLINE", "1")]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] emitperspline;

        public ComputeShaderResource GetEmitter(
            bool initial, bool color, bool emitterID)
        {
            // Example: emitterID and color give 4 + 1 = 5.
            var index = 0
                + (emitterID ? 4 : 0)
                + (initial ? 2 : 0)
                + (color ? 1 : 0);

            return this.emit[index];
        }

        public ComputeShaderResource GetEmitterPerSpline(
            bool initial, bool color, bool emitterID)
        {
            // The same flags give the same index as in GetEmitter; only the array read differs.
            var index = 0
                + (emitterID ? 4 : 0)
                + (initial ? 2 : 0)
                + (color ? 1 : 0);

            return this.emitperspline[index];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(this.emit);
            Utilities.SafeDisposeAll(this.emitperspline);
        }
    }
}
