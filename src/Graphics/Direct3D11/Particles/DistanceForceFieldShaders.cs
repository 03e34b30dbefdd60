/*
 * Keeps two compute shader arrays for distance-field forces, one built from DistanceField2d.fx and
 * one from DistanceField3d.fx. Each array is indexed by the PARTICLE_USE_SELECTION flag. Dispose
 * releases both arrays.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : distance field texture force", SchaderCollectionStorage.PreferIsolated)]
    public class DistanceForceFieldShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles/behaviours/force//DistanceField2d.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] csTexture2d;
        /// <summary>
        /// Returns index 1 for selection runs and 0 otherwise. The 3D getter below follows the same
        /// rule.
        /// </summary>
        public ComputeShaderResource GetShader2d(bool useSelection)
        {
            return csTexture2d[useSelection ? 1 : 0];
        }

        [ShaderDescriptor("/fx/particles/behaviours/force//DistanceField3d.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] csTexture3d;
        /// <summary>
        /// Used by DistanceFieldTexture3d, with the choice driven by the behaviour context's
        /// selection flag.
        /// </summary>
        public ComputeShaderResource GetShader3d(bool useSelection)
        {
            return csTexture3d[useSelection ? 1 : 0];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(csTexture2d);
            Utilities.SafeDisposeAll(csTexture3d);
        }
    }
}
