/*
 * An attribute that carries one shader macro, built from a name and a definition, for a class or
 * field.
 */
using System;
using SharpDX.Direct3D;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// AllowMultiple lets several of these stack on one target, one macro each.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, AllowMultiple = true)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ShaderMacroAttribute : Attribute
    {
        /// <summary>
        /// The macro defined when compiling the shader.
        /// </summary>
        public readonly ShaderMacro Macro;

        public ShaderMacroAttribute(string name, string definition)
        {
            Macro = new ShaderMacro(name, definition);
        }
    }
}
