/*
 * Holds the compute shader built from OriginForce.fx in an array indexed by the
 * PARTICLE_USE_SELECTION flag, and returns the entry for a selection flag; Dispose releases the
 * whole array.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : force to origin", SchaderCollectionStorage.PreferIsolated)]
    public class ForceOriginShaders : IDisposable
    {
        #region Compute shaders

        [ShaderDescriptor("/fx/particles/behaviours/force//OriginForce.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] cs;
        /// <summary>
        /// Returns entry 1 when useSelection is true and entry 0 otherwise.
        /// </summary>
        public ComputeShaderResource GetShader(bool useSelection)
        {
            return cs[useSelection ? 1 : 0];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(cs);
        }
        #endregion
    }
}
