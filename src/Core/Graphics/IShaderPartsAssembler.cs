/*
 * Builds byte code from a host descriptor and any number of shader parts, keyed by a Guid.
 */
using System;

namespace SeldaVik.Core.Graphics
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IShaderPartsAssembler
    {
        ShaderByteCode Assemble(Guid uniqueId, ShaderDescriptor hostDescriptor, params IShaderPart[] shaderParts);
    }
}
