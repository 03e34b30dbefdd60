/*
 * Holds the compute shader built from GravityFieldForce.fx in an array indexed by the
 * PARTICLE_USE_SELECTION flag, and returns the entry for a selection flag; Dispose releases the
 * whole array.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : gravity field", SchaderCollectionStorage.PreferIsolated)]
    public class GravityFieldForceShaders : IDisposable
    {
        #region Compute shaders

        [ShaderDescriptor("/fx/particles/behaviours/force//GravityFieldForce.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] csPosition;
        /// <summary>
        /// Returns entry 1 for selection runs and entry 0 for all others.
        /// </summary>
        public ComputeShaderResource GetPositionShader(bool useSelection)
        {
            return csPosition[useSelection ? 1 : 0];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(csPosition);
        }
        #endregion
    }
}
