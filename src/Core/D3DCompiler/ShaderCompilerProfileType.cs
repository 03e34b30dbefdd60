/*
 * Profile kinds for shader compilation: five pipeline stages plus effect and library targets.
 */
namespace SeldaVik.Core.D3DCompiler
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum ShaderCompilerProfileType
    {
        VertexShader,
        HullShader,
        DomainShader,
        GeometryShader,
        PixelShader,
        Effect,
        Library
    }
}
