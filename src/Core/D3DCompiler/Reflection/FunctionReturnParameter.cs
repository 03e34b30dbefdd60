/*
 * Holds the kind and semantic of a shader function's return value as an immutable pair set once in
 * the constructor.
 */
using SharpDX.D3DCompiler;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.D3DCompiler.Reflection
{
    [ComVisible(false)]
    public sealed class FunctionReturnParameter
    {
        public readonly string Semantic;
        public readonly VariableKind Kind;

        public FunctionReturnParameter(VariableKind kind, string semantic)
        {
            this.Semantic = semantic;
            this.Kind = kind;
        }
    }
}
