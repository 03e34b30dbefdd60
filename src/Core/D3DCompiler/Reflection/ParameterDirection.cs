
/*
 * Whether a reflected shader parameter is input, output or both.
 */
namespace SeldaVik.Core.D3DCompiler.Reflection
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum ParameterDirection
    {
        In,
        Out,
        InOut
    }
}
