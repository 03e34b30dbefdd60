/*
 * Groups the compute shader variants for volume-based emission and maps flag combinations to array
 * indices. There are four shader sets. A direct emitter has three on/off macros, giving eight
 * variants. A filter varies by Comparer mode and a color-texture flag. The emit-count builder is
 * shared, and a buffer emitter has four variants, built with the same macros as the texture
 * emitter's. The getters compute indices from their flags, so each array must hold its variants in
 * the order that arithmetic expects.
 */
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : volume emitter", SchaderCollectionStorage.PreferIsolated)]
    public class VolumeEmitterShaders : System.IDisposable
    {
        /// <summary>
        /// The numeric values are used twice: as the FILTER_MODE macro range, and shifted left by
        /// one in GetFilter's index.
        /// </summary>
        public enum Comparer : int
        {
            Near = 0,
            Inside = 1,
            Outside = 2,
        }

        [ShaderDescriptor("/fx/particles/emitters//VolumeEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] directEmitter;
        [ShaderDescriptor("/fx/particles/emitters//VolumeFilter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderEnumMacroRange("FILTER_MODE", typeof(Comparer))]
        [ShaderBoolMacro("ENABLE_COLOR_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] filter;
        [ShaderDescriptor("/fx/particles/emitters//SetEmitterCount.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource setemittercount;

        [ShaderDescriptor("/fx/particles/emitters//UniformBufferEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "1")]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("COUNT_MODE_RAW", "1")]
        [ShaderMacro("EMIT_COLOR_BUFFER", "1")]
        [ShaderMacro("USE_RANDOM_INDEX", "1")]
        private ComputeShaderResource[] emitter;

        /// <summary>
        /// The comparer takes the higher bits and the color flag the lowest bit. Near without color
        /// gives 0, Near with color gives 1, Inside with color gives 3, and Outside without color
        /// gives 4.
        /// </summary>
        public ComputeShaderResource GetFilter(Comparer comparer, bool enableColor)
        {
            // enableColor = 0 => index 0
            // enableColor = 1 => index 1, comparer = Near
            return filter[((int)comparer) << 1 | (enableColor ? 1 : 0)];
        }

        public ComputeShaderResource GetEmitCountBuilder()
        {
            return setemittercount;
        }

        /// <summary>
        /// Same layout as the texture emitter's getter: emitterID is worth 2 and allowInitial is
        /// worth 1.
        /// </summary>
        public ComputeShaderResource GetEmitter(bool allowInitial, bool emitterID)
        {
            int index = 0; // !emitterId && !initial => index 0

            if (emitterID)
                index += 2; // !initial && emitterId => index 2

            if (allowInitial)
                index += 1; // initial && emitterId => index 3, initial && !emitterId => index 1

            return emitter[index];
        }


        /// <summary>
        /// The three flags form a three-bit index: emitterID is worth 4, allowInitial 2 and color
        /// 1. So initial plus color gives 3, and all three flags give 7.
        /// </summary>
        public ComputeShaderResource GetDirectEmitter(bool allowInitial, bool emitterID, bool color)
        {
            int index = 0; // !color && !emitterId && !initial => index 0

            if (emitterID)
                index += 4;

            if (allowInitial)
                index += 2;

            if (color)
                index += 1;

            return directEmitter[index];
        }

        /// <summary>
        /// Frees all three arrays and the count-builder shader.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDisposeAll(emitter);
            SeldaVik.Core.Utilities.SafeDisposeAll(filter);
            SeldaVik.Core.Utilities.SafeDisposeAll(directEmitter);
            SeldaVik.Core.Utilities.SafeDispose(ref setemittercount);
        }
    }
}
