/*
 * Holds the two-way and three-way blend-weight compute shaders, both from BlendWeights.fx, exposes
 * them through getters, and disposes both.
 */
using System;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders
{
    public class WeightShaders:IDisposable
    {
        /// <summary>
        /// The entry points differ only in the number of blend inputs.
        /// </summary>
        [ShaderDescriptor("/fx/modifiers/BlendWeights.fx", "CS_Index_TwoWay", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource twoWay;

        [ShaderDescriptor("/fx/modifiers/BlendWeights.fx", "CS_Index_ThreeWay", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource threeWay;

        public void Dispose()
        {
            Utilities.SafeDispose(ref twoWay);
            Utilities.SafeDispose(ref threeWay);
        }
        
        public ComputeShaderResource TwoWay()
        {
            return twoWay;
        }

        public ComputeShaderResource ThreeWay()
        {
            return threeWay;
        }
    }
}
