/*
 * Holds the selection and non-selection compute shader variants that ForceByMass dispatches.
 * Dispose releases the whole array.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;

    [ShaderCollection("Particles : force by mass", SchaderCollectionStorage.PreferIsolated)]
    public class ForceByMassShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles/behaviours/preintegrate//ForceByMass.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION")]
        private ComputeShaderResource[] cs;

        /// <summary>
        /// The bool is turned straight into an array index: false gives 0 and true gives 1.
        /// </summary>
        public ComputeShaderResource GetShader(bool useSelection)
        {
            return this.cs[useSelection ? 1 : 0];
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            this.cs.SafeDisposeAll();
        }

        #endregion
    }
}
