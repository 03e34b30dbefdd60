/*
 * Describes one shader function parameter as an immutable record of name, kind, position,
 * direction and semantic, which IsEqual compares field by field.
 */
using SharpDX.D3DCompiler;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.D3DCompiler.Reflection
{
    [ComVisible(false)]
    public sealed class ShaderFunctionParameter
    {
        public readonly string Name;
        public readonly int Order;
        public readonly string Semantic;
        public readonly ParameterDirection Direction;
        public readonly VariableKind Kind;

        public ShaderFunctionParameter(string name, VariableKind kind, int order, ParameterDirection direction, string semantic)
        {
            this.Name = name;
            this.Order = order;
            this.Direction = direction;
            this.Semantic = semantic;
            this.Kind = kind;
        }

        /// <summary>
        /// Returns true only when all five fields match, with strings compared by value; a null
        /// other throws a NullReferenceException.
        /// </summary>
        public bool IsEqual(ShaderFunctionParameter other)
        {
            return 
                this.Name == other.Name &&
                this.Direction == other.Direction &&
                this.Kind == other.Kind &&
                this.Semantic == other.Semantic &&
                this.Order == other.Order;
        }
    }
}
