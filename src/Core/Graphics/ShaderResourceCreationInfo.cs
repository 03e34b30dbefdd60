/*
 * Couples a resource name and owner Guid with the shader bytecode to create from.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Graphics
{
    [ComVisible(false)]
    public struct ShaderResourceCreationInfo
    {
        public ResourceCreationInfo Info;
        public ShaderByteCode ByteCode;
    }
}
