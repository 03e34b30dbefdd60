using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Graphics
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, AllowMultiple = true)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ShaderStringRange : Attribute
    {
        /// <summary>
        /// Name of the macro.
        /// </summary>
        public readonly string Name;
        /// <summary>
        /// Values the macro takes, one permutation each.
        /// </summary>
        public readonly IReadOnlyList<string> Choices;

        public ShaderStringRange(string name, string[] choices)
        {
            Name = name;
            Choices = choices;
        }
    }
}
