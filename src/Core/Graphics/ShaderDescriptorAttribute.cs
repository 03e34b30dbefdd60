using System;

namespace SeldaVik.Core.Graphics
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ShaderDescriptorAttribute : Attribute
    {
        /// <summary>
        /// Path of the shader source.
        /// </summary>
        public readonly string Path;
        /// <summary>
        /// Entry point function of the shader.
        /// </summary>
        public string EntryPoint { get; set; }
        /// <summary>
        /// Shader type to compile to.
        /// </summary>
        public ShaderByteCodeType ByteCodeType { get; private set; }

        public ShaderByteCodeType Type
        {
            get { return ByteCodeType; }
            set { ByteCodeType = value; }
        }

        public ShaderDescriptorAttribute(string effectPath)
        {
            Path = effectPath;
        }

        public ShaderDescriptorAttribute(string effectPath, string entryPoint, ShaderByteCodeType shaderType)
        {
            Path = effectPath;
            EntryPoint = entryPoint;
            ByteCodeType = shaderType;
        }
    }
}
