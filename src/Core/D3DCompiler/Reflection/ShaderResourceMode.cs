
namespace SeldaVik.Core.D3DCompiler.Reflection
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum ShaderResourceMode
    {
        /// <summary>
        /// Read is 0, the default. Normal and ExplicitlyBound tell whether the shader source gave the
        /// register itself.
        /// </summary>
        Read,
        ReadWrite,
        Normal,
        ExplicitlyBound
    }
}
