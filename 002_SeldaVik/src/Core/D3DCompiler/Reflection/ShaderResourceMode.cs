
namespace SeldaVik.Core.D3DCompiler.Reflection
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum ShaderResourceMode
    {
        /// <summary>
        /// Read is 0, the default; ReadWrite is the only other mode.
        /// </summary>
        Read,
        ReadWrite
    }
}
