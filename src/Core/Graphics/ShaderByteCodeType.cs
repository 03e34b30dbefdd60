/*
 * Kind of compiled shader bytecode: one of six shader stages, an effect, or a library.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Graphics
{
    [ComVisible(false)]
    public enum ShaderByteCodeType
    {
        VertexShader,
        HullShader,
        DomainShader,
        GeometryShader,
        PixelShader,
        ComputeShader,
        Effect,
        Library
    }
}
