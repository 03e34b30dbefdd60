using System.Linq;
using SharpDX.Direct3D;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Names one shader to build: source path, stage, entry point and macros.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class ShaderDescriptor
    {
        public readonly string Path;
        public readonly ShaderByteCodeType ShaderType;
        public readonly string EntryPoint;
        public readonly ShaderMacro[] Defines;

        public ShaderDescriptor(string path, ShaderByteCodeType shaderType, string entryPoint, params ShaderMacro[] defines)
        {
            Path = path;
            ShaderType = shaderType;
            EntryPoint = entryPoint;
            Defines = defines ?? new ShaderMacro[0];
        }

        /// <summary>
        /// The same shader with the given macros added after its own.
        /// </summary>
        public ShaderDescriptor WithMacros(params ShaderMacro[] macros)
        {
            return new ShaderDescriptor(Path, ShaderType, EntryPoint, Defines.Concat(macros).ToArray());
        }

        public bool IsEqual(ShaderDescriptor other)
        {
            return Path == other.Path &&
                ShaderType == other.ShaderType &&
                EntryPoint == other.EntryPoint &&
                D3DCompiler.Utilities.AreMacrosIdentical(Defines, other.Defines);
        }
    }
}
