/*
 * Holds the compute shader variants for the age comparison, two per comparison direction, and
 * hands out the one that matches the selection state.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : age compare", SchaderCollectionStorage.PreferIsolated)]
    public class AgeCompareShaders : IDisposable
    {
        /// <summary>
        /// Built without an OPERATOR macro, unlike cs_older, which defines OPERATOR as &gt;.
        /// </summary>
        [ShaderDescriptor("/fx/particles/selectors//AgeCompare.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] cs_younger;

        [ShaderDescriptor("/fx/particles/selectors//AgeCompare.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("OPERATOR", ">")]
        ComputeShaderResource[] cs_older;
            
        /// <summary>
        /// Element 0 is taken as the variant without selection and element 1 as the variant with
        /// it. The array is not assigned in this class.
        /// </summary>
        public ComputeShaderResource GetShaderYounder(bool useSelection )
        {
            var index = useSelection ? 1 : 0;
            return cs_younger[index];
        }

        public ComputeShaderResource GetShaderOlder(bool useSelection)
        {
            var index = useSelection ? 1 : 0;
            return cs_older[index];
        }

        public void Dispose()
        {
            cs_younger.SafeDisposeAll();
            cs_older.SafeDisposeAll();
        }
    }
}
