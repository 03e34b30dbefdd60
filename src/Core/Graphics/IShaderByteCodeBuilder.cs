
/*
 * Produces shader byte code for a descriptor, and resolves the same descriptor to a path string.
 */
namespace SeldaVik.Core.Graphics
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IShaderByteCodeBuilder
    {
        ShaderByteCode GetByteCode(ShaderDescriptor shaderDescriptor);

        string ResolveShaderPath(ShaderDescriptor shaderDescriptor);
    }
}
