using System;

namespace SeldaVik.Core.Graphics
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, AllowMultiple = true)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ShaderEnumMacroRange : Attribute
    {
        /// <summary>
        /// Name of the macro.
        /// </summary>
        public readonly string Name;
        /// <summary>
        /// Enum whose values the macro takes, one permutation each.
        /// </summary>
        public readonly Type enumType;

        public ShaderEnumMacroRange(string name, Type enumType)
        {
            Name = name;
            this.enumType = enumType;
        }
    }
}
