/*
 * Groups the compute shader variants for the bounds behaviour, all taken from the same Bounds.fx
 * source with the entry points CS_Warp, CS_Clamp and CS_Origin. Each private array is described by
 * attributes naming its entry point and macros, and the class never assigns the arrays itself. The
 * three getters turn a selection flag into an index into their own array, and Dispose releases all
 * three arrays together.
 */
using System;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Shader variants for the bounds behaviour. Each array holds two entries: index 0 processes
    /// all particles, index 1 only the selection.
    /// </summary>
    [ShaderCollection("Particles : bounds", SchaderCollectionStorage.PreferIsolated)]
    public class BoundsShaders : IDisposable
    {
        #region - Warp -
        /// <summary>
        /// Warp is compiled with PARTICLE_ENABLE_INITIALPOSITION at 0, so its two variants differ
        /// only by the selection macro.
        /// </summary>
        [ShaderDescriptor("/fx/particles/behaviours/postintegrate//Bounds.fx", "CS_Warp", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("PARTICLE_ENABLE_INITIALPOSITION", "0")]
        private ComputeShaderResource[] cs_warp;

        public ComputeShaderResource GetWarpShader(bool useSelection)
        {
            // The ZeroOne selection macro gives index 0 for false and 1 for true.
            int index = (useSelection) ? 1 : 0;

            return cs_warp[index];
        }

        #endregion
        #region - Clamp -

        [ShaderDescriptor("/fx/particles/behaviours/postintegrate//Bounds.fx", "CS_Clamp", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("PARTICLE_ENABLE_INITIALPOSITION", "0")]
        private ComputeShaderResource[] cs_clamp;

        public ComputeShaderResource GetClampShaders(bool useSelection)
        {
            // False picks index 0, which processes all particles, and true picks index 1, which
            // processes only the selection.
            int index = (useSelection) ? 1 : 0;

            return cs_clamp[index];
        }

        #endregion
        #region - Origin -

        /// <summary>
        /// Unlike warp and clamp, origin sets PARTICLE_ENABLE_INITIALPOSITION to 1.
        /// </summary>
        [ShaderDescriptor("/fx/particles/behaviours/postintegrate//Bounds.fx", "CS_Origin", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("PARTICLE_ENABLE_INITIALPOSITION", "1")]
        private ComputeShaderResource[] cs_origin;

        public ComputeShaderResource GetOriginShaders(bool useSelection)
        {
            int index = (useSelection) ? 1 : 0;

            return cs_origin[index];
        }

        #endregion

        #region - Clean Up -

        public void Dispose()
        {
            // Disposes every variant of all three arrays.
            Utilities.SafeDisposeAll(cs_warp);
            Utilities.SafeDisposeAll(cs_origin);
            Utilities.SafeDisposeAll(cs_clamp);
        }

        #endregion
    }
}
