/*
 * Holds the compute shader built from NoiseForce.fx in an array indexed by the
 * PARTICLE_USE_SELECTION flag, and returns the matching entry; Dispose releases the array.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : noise force", SchaderCollectionStorage.PreferIsolated)]
    public class NoiseForceShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles/behaviours/force//NoiseForce.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] csPosition;
        /// <summary>
        /// Returns entry 1 for selection runs and entry 0 otherwise.
        /// </summary>
        public ComputeShaderResource GetShader(bool useSelection)
        {
            return csPosition[useSelection ? 1 : 0];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(csPosition);
        }
    }
}
