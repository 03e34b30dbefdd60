/*
 * Holds the compute shader variants for the morph origin post-integrate step. The array is indexed
 * by whether selection is used, and Dispose releases every entry.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using SharpDX;
    using SharpDX.Direct3D11;
    using Buffer = SharpDX.Direct3D11.Buffer;

    [ShaderCollection("Particles : morph origin", SchaderCollectionStorage.PreferIsolated)]
    public class MorphOriginShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles/behaviours/postintegrate/_kinematic/MorphOrigin.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION")]
        private ComputeShaderResource[] cs;

        /// <summary>
        /// The flag picks index 1 when set and index 0 otherwise. The array needs at least two
        /// entries for both paths to work.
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
