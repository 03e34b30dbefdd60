/*
 * Holds the two selection variants of the mass compare shader and returns one by selection state.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : mass compare", SchaderCollectionStorage.PreferIsolated)]
    public class FixedMassShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles/selectors//MassCompare.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] cs_fixedmass;
            
        /// <summary>
        /// Index 0 is the variant without selection and index 1 the variant with it. The array is
        /// not assigned in this class.
        /// </summary>
        public ComputeShaderResource GetShader(bool useSelection )
        {
            var index = useSelection ? 1 : 0;
            return cs_fixedmass[index];
        }

        public void Dispose()
        {
            cs_fixedmass.SafeDisposeAll();
        }
    }
}
