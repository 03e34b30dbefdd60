/*
 * Shader target level, with Unspecified as the zero default.
 */
namespace SeldaVik.Core.D3DCompiler
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum ShaderTargetLevel
    {
        Unspecified,
        Level11,
        Level11_1
    }
}
