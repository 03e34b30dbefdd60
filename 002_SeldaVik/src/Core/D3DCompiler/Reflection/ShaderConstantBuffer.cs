using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.D3DCompiler.Reflection
{
    [ComVisible(false)]
    public sealed class ShaderConstantBuffer
    {
        public readonly string Name;
        public readonly System.Collections.Generic.IReadOnlyList<ShaderVariable> Variables;
        public readonly int BindSlot;
        public readonly int TotalSize;

        public ShaderConstantBuffer(string name, IReadOnlyList<ShaderVariable> variables, int bindSlot, int totalSize )
        {
            this.Name = name;
            this.Variables = variables;
            this.BindSlot = bindSlot;
            this.TotalSize = totalSize;
        }
    }
}
