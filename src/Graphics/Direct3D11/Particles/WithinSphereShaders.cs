/*
 * Holds the two selection variants of the within-sphere compute shader and returns one by
 * selection state.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : within spehre", SchaderCollectionStorage.PreferIsolated)]
    public class WithinSphereShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles/selectors//WithinSphere.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] cs;
            
        /// <summary>
        /// Index 0 is the variant without selection and index 1 the variant with it. The array is
        /// not assigned in this class.
        /// </summary>
        public ComputeShaderResource GetShader(bool useSelection )
        {
            var index = useSelection ? 1 : 0;
            return cs[index];
        }

        public void Dispose()
        {
            cs.SafeDisposeAll();
        }
    }
}
