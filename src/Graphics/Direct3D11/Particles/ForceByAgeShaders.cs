/*
 * Holds the compute shader variants for the force-by-age behaviour. It returns the variant that
 * matches whether the behaviour is applied to a selection, and Dispose releases every variant in
 * the array.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using SharpDX;
    using SharpDX.Direct3D11;
    using Buffer = SharpDX.Direct3D11.Buffer;

    [ShaderCollection("Particles : force by age", SchaderCollectionStorage.PreferIsolated)]
    public class ForceByAgeShaders : IDisposable
    {
        /// <summary>
        /// This array is never assigned in this class. It is filled from the descriptor and macro
        /// attributes when ForceByAge calls CreateShaderCollection.
        /// </summary>
        [ShaderDescriptor("/fx/particles/behaviours/preintegrate/_force/ForceByAge.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION")]
        private ComputeShaderResource[] cs;

        /// <summary>
        /// False maps to index 0 and true maps to index 1, so the array must hold at least two
        /// entries.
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
