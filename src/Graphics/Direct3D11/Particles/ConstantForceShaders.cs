/*
 * Holds the compute shader built from ConstantForce.fx in an array indexed by the
 * PARTICLE_USE_SELECTION flag, and returns the entry that matches a selection flag; Dispose
 * releases the whole array through Utilities.SafeDisposeAll.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : constant force", SchaderCollectionStorage.PreferIsolated)]
    public class ConstantForceShaders : IDisposable
    {
        #region Compute shaders

        [ShaderDescriptor("/fx/particles/behaviours/force//ConstantForce.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] csPosition;
        /// <summary>
        /// Entry 1 serves selection runs and entry 0 serves all others.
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
