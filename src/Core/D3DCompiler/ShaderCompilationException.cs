using SeldaVik.Core.Graphics;
using System;
using System.Runtime.InteropServices;


namespace SeldaVik.Core.D3DCompiler
{
    /// <summary>
    /// Thrown if fxc has encountered an issue while compiling a developer-sourced HLSL shader.
    /// </summary>
    /// <seealso cref="System.Exception" />
    [ComVisible(false)]  
    public class ShaderCompilationException : Exception
    {
        /// <summary>
        /// This identifies which shader failed, since the message carries only the compiler output.
        /// </summary>
        public readonly ShaderDescriptor ShaderDescriptor;
        public ShaderCompilationException(ShaderDescriptor shaderDescriptor, string message) : base(message) 
        {
            this.ShaderDescriptor = shaderDescriptor;
        }
    }
}
