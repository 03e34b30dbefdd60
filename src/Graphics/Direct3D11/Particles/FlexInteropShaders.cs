/*
 * Holds four compute shaders, all taken from one effect file, that move particle data between the
 * engine and the Flex simulation: setting positions with a uniform or per-particle inverse mass,
 * extracting positions and setting active indices. Each accessor returns its field unchanged, and
 * Dispose disposes all four.
 */
#region Using Directives

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;

#endregion Using Directives

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FlexInteropShaders : System.IDisposable
    {
        #region Fields

        /// <summary>
        /// Each field's descriptor names its compute entry point, which the matching public
        /// accessor below hands out.
        /// </summary>
        [ShaderDescriptor("/fx/particles//misc/FlexInterop.fx", "CS_SetPositionMass_Uniform", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource setuniformmass;        
        [ShaderDescriptor("/fx/particles//misc/FlexInterop.fx", "CS_SetPositionInverseMass_Buffer", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource setinverseMass;
        [ShaderDescriptor("/fx/particles//misc/FlexInterop.fx", "CS_ExtractPosition", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource extractposition;
        [ShaderDescriptor("/fx/particles//misc/FlexInterop.fx", "CS_SetActiveIndices", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource setactiveindices;

        #endregion Fields

        /// <summary>
        /// Disposes the four shaders. Any resource handed out by an accessor must not be used after
        /// this call.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref setuniformmass);
            Utilities.SafeDispose(ref extractposition);
            Utilities.SafeDispose(ref setactiveindices);
            Utilities.SafeDispose(ref setinverseMass);
        }

        /// <summary>
        /// Returns the field itself without copying, so the caller shares it with this instance.
        /// </summary>
        public ComputeShaderResource SetUniformMass()
        {
            return setuniformmass;
        }

        public ComputeShaderResource ExtractPosition()
        {
            return extractposition;
        }

        public ComputeShaderResource SetActiveIndices()
        {
            return setactiveindices;
        }

        public ComputeShaderResource SetInverseMass()
        {
            return setinverseMass;
        }
    }
}
