/*
 * Chooses one screen space emitter compute-shader variant by packing five boolean flags into an
 * index from 0 to 31, and passes the variant array to Utilities.SafeDisposeAll on Dispose.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;

    [ShaderCollection("Particles : screen space emitter", SchaderCollectionStorage.PreferIsolated)]
    public class ScreenSpaceEmitterShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles/emitters//ScreenSpaceEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_NORMALS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_CUSTOM", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] emitter;

        public ComputeShaderResource GetEmitter(
            bool allowInitial,
            bool emitterID, bool enableColor, bool normal, bool custom)
        {
            // The weights follow the field's macro order: emitterID 16, enableColor 8, normal 4,
            // allowInitial 2 and custom 1. Example: normal and custom give 4 + 1 = 5.
            var index = 0
                        + (emitterID ? 16 : 0)
                        + (enableColor ? 8 : 0)
                        + (normal ? 4 : 0)
                        + (allowInitial ? 2 : 0)
                        + (custom ? 1 : 0);

            return this.emitter[index];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(this.emitter);
        }
    }
}
