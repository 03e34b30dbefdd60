/*
 * Holds the compute shader built from BrownianForce.fx in an array indexed by the
 * PARTICLE_USE_SELECTION flag, and hands out the entry that matches a selection flag; Dispose
 * passes the whole array to Utilities.SafeDisposeAll.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : brownian force", SchaderCollectionStorage.Default)]
    public class BrownianForceShaders : IDisposable
    {
        #region Compute shaders

        [ShaderDescriptor("/fx/particles/behaviours/force//BrownianForce.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] csPosition;
        /// <summary>
        /// Returns entry 1 when useSelection is true and entry 0 otherwise.
        /// </summary>
        public ComputeShaderResource GetShader(bool useSelection)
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
