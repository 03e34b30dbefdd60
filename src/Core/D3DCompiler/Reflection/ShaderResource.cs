/*
 * One bound resource from a shader binding table, fixed at construction: its name, its kind from
 * TryGetResourceKind, whether its register was given explicitly, and its bind point.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.D3DCompiler.Reflection
{
    [ComVisible(false)]
    public sealed class ShaderResource
    {
        public readonly string Name;
        public readonly ShaderResourceKind Kind;
        public readonly ShaderResourceMode Mode;
        public readonly int BindPoint;

        public ShaderResource(string name, ShaderResourceKind kind, ShaderResourceMode mode, int bindPoint)
        {
            this.Name = name;
            this.Kind = kind;
            this.Mode = mode;
            this.BindPoint = bindPoint;
        }
    }
}
