using System;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Applies to classes only, once per class. Inherited keeps its default of true, so derived
    /// classes also report the base class's attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ShaderByteCodeTypeAttribute : Attribute
    {
        /// <summary>
        /// Shader type to compile class to.
        /// </summary>
        public readonly ShaderByteCodeType Type;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShaderByteCodeTypeAttribute"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public ShaderByteCodeTypeAttribute(ShaderByteCodeType type)
        {
            Type = type;
        }
    }
}
