/*
 * Looks up compute-shader permutations for the velocity damping pass. All three arrays are built
 * from the same CS entry point of DampVelocity.fx and differ only in which of the ENABLE_DAMP and
 * ENABLE_CLAMP macros are defined. DampVelocity.Apply picks one getter from its Mode. Any value
 * other than Damp or Clamp falls through to GetDampClampShader.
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
    [ShaderCollection("Particles : damp velocity", SchaderCollectionStorage.PreferIsolated)]
    public class DampVelocityShaders : IDisposable
    {
        #region - Damp -

        /// <summary>
        /// Only the selection flag varies here, so each array holds two entries: selection off at
        /// 0, on at 1.
        /// </summary>
        [ShaderDescriptor("/fx/particles/behaviours/postintegrate//DampVelocity.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("ENABLE_DAMP", "1")]
        private ComputeShaderResource[] cs_dampOnly;

        public ComputeShaderResource GetDampShader(bool useSelection)
        {
            // Index 1 is the selection variant, and false maps to 0.
            int index = (useSelection) ? 1 : 0;

            return cs_dampOnly[index];
        }


        #endregion
        #region - Mode 1 -
        [ShaderDescriptor("/fx/particles/behaviours/postintegrate//DampVelocity.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("ENABLE_CLAMP", "1")]
        private ComputeShaderResource[] cs_ClampOnly;

        public ComputeShaderResource GetClampShader(bool useSelection)
        {
            int index = (useSelection) ? 1 : 0;

            return cs_ClampOnly[index];
        }

        #endregion
        #region - Mode 2 -

        /// <summary>
        /// This array defines both macros, so this permutation damps and clamps in one dispatch.
        /// </summary>
        [ShaderDescriptor("/fx/particles/behaviours/postintegrate//DampVelocity.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("ENABLE_DAMP", "1")]
        [ShaderMacro("ENABLE_CLAMP", "1")]
        private ComputeShaderResource[] cs_DampClamp;

        public ComputeShaderResource GetDampClampShader(bool useSelection)
        {
            int index = (useSelection) ? 1 : 0;

            return cs_DampClamp[index];
        }


        #endregion

        #region - Clean Up -

        /// <summary>
        /// All three arrays are released here, and the order does not matter because they are
        /// independent.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDisposeAll(cs_ClampOnly);
            Utilities.SafeDisposeAll(cs_DampClamp);
            Utilities.SafeDisposeAll(cs_dampOnly);
        }

        #endregion
    }
}
