/*
 * One constant buffer variable, fixed at construction. DefaultValue is null when the shader stores
 * no default; otherwise it is a boxed bool, int, uint, float, Vector2, Vector3, Vector4 or Matrix
 * that matches Kind.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.D3DCompiler.Reflection
{
    [ComVisible(false)]
    public sealed class ShaderVariable
    {
        public readonly string Name;
        public readonly VariableKind Kind;
        public readonly object DefaultValue;
        /// <summary>
        /// Byte offset of the variable in its constant buffer.
        /// </summary>
        public readonly int Location;

        public ShaderVariable(string name, VariableKind kind, object defaultValue, int location)
        {
            this.Name = name;
            this.Kind = kind;
            this.DefaultValue = defaultValue;
            this.Location = location;
        }
    }
}
