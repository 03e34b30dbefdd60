/*
 * Pairs a shader stage type with its compiled bytecode bytes. The bytes are given directly or
 * taken from a D3DCompiler compilation result.
 */
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Compiled bytecode of one shader stage.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class ShaderByteCode
    {
        public readonly ShaderByteCodeType ShaderType;
        public readonly byte[] Data;

        public ShaderByteCode(ShaderByteCodeType shaderType, byte[] data)
        {
            ShaderType = shaderType;
            // Stores the array reference as given, so later writes to that array show through
            // Data.
            Data = data;
        }

        /// <summary>
        /// Takes the byte array from the compilation result's Bytecode and stores it through the
        /// first constructor.
        /// </summary>
        public ShaderByteCode(ShaderByteCodeType shaderType, CompilationResult compilationResult)
            : this(shaderType, compilationResult.Bytecode.Data)
        {
        }
    }
}
