/*
 * Pairs the constant buffers and bound resources that ReflectShaderBytecode collects. Both are
 * read-only fields assigned once that hold the lists as passed; for a shader without resource
 * definitions both lists are empty, not null.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.D3DCompiler.Reflection
{
    /// <summary>
    /// The constant buffers and bound resources a compiled shader declares.
    /// </summary>
    [ComVisible(false)]
    public sealed class ShaderReflectionResult
    {
        public readonly IReadOnlyList<ShaderConstantBuffer> ConstantsBuffers;
        public readonly IReadOnlyList<ShaderResource> ShaderResources;

        public ShaderReflectionResult(IReadOnlyList<ShaderConstantBuffer> constantsBuffers, IReadOnlyList<ShaderResource> shaderResources)
        {
            this.ConstantsBuffers = constantsBuffers;
            this.ShaderResources = shaderResources;
        }
    }
}
