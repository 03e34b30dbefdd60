/*
 * Holds the emitter id comparison shader variants, two for equality and two for inequality, and
 * returns the one that matches the selection state.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : emittedid", SchaderCollectionStorage.PreferIsolated)]
    public class EmitterIDShaders : IDisposable
    {
        /// <summary>
        /// Built without an OPERATOR macro, while cs_notequal defines OPERATOR as !=.
        /// </summary>
        [ShaderDescriptor("/fx/particles/selectors//EmitterID.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] cs_equal;

        [ShaderDescriptor("/fx/particles/selectors//EmitterID.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("OPERATOR", "!=")]
        ComputeShaderResource[] cs_notequal;
            
        /// <summary>
        /// Index 0 is treated as the variant without selection and index 1 as the variant with it.
        /// </summary>
        public ComputeShaderResource GetShaderEqual(bool useSelection )
        {
            var index = useSelection ? 1 : 0;
            return cs_equal[index];
        }

        public ComputeShaderResource GetShaderNotEqual(bool useSelection)
        {
            var index = useSelection ? 1 : 0;
            return cs_notequal[index];
        }

        public void Dispose()
        {
            cs_equal.SafeDisposeAll();
            cs_notequal.SafeDisposeAll();
        }
    }
}
