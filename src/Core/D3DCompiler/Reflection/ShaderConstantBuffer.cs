/*
 * Holds a reflected constant buffer's name, variables, bind slot and total size in read-only
 * fields set once by the constructor, and checks whether any of its variables has one of a given
 * set of names.
 */
using System.Collections.Generic;
using System.Linq;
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

        /// <summary>
        /// Returns true at the first variable whose name is found in variableNames through LINQ
        /// Contains; an empty Variables or variableNames list gives false.
        /// </summary>
        public bool ContainsAnyVariable(IReadOnlyList<string> variableNames)
        {
            for (int i = 0; i < Variables.Count; i++)
            {
                if (variableNames.Contains(Variables[i].Name))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
