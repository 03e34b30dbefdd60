/*
 * Holds the compute shader variants for the kinematic transform post-integrate step, one for each
 * state of the PARTICLE_USE_SELECTION macro. Dispose releases the whole array.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using SharpDX;
    using SharpDX.Direct3D11;
    using Buffer = SharpDX.Direct3D11.Buffer;

    [ShaderCollection("Particles : kinematic transform", SchaderCollectionStorage.PreferIsolated)]
    public class KinematicTransformShaders : IDisposable
    {
        /// <summary>
        /// Filled from this descriptor and macro attribute when the collection is created. The
        /// class itself never assigns the array.
        /// </summary>
        [ShaderDescriptor("/fx/particles/behaviours/postintegrate/_kinematic/KinematicTransform.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION")]
        private ComputeShaderResource[] cs;

        /// <summary>
        /// false returns index 0 and true returns index 1.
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
