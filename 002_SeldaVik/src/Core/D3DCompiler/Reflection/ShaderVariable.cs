using System.Runtime.InteropServices;

namespace SeldaVik.Core.D3DCompiler.Reflection
{
    [ComVisible(false)]
    public sealed class ShaderVariable
    {
        public readonly string Name;
        public readonly VariableKind Kind;
        public readonly object DefaultValue;

        public ShaderVariable(string name, VariableKind kind, object defaultValue)
        {
            this.Name = name;
            this.Kind = kind;
            this.DefaultValue = defaultValue;
        }
    }
}
