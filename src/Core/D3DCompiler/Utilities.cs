/*
 * Provides shader compilation helpers over SharpDX's D3DCompiler: an order-independent comparison
 * of macro arrays, a mapping from shader byte code type to a shader model 5.0 profile string, and
 * two Compile extensions on a shader descriptor. Both compile methods choose the profile with
 * GetProfile, compile at optimization level 3 with the descriptor's defines and the optional
 * include handler, and differ only in where the source text comes from.
 */
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using System;
using System.Runtime.InteropServices;
using Zio;

namespace SeldaVik.Core.D3DCompiler
{
    [ComVisible(false)]
    public static class Utilities
    {
        /// <summary>
        /// Arrays match when they have the same length and each macro in the first equals some
        /// macro in the second, so order does not matter; a null array throws
        /// ArgumentNullException.
        /// </summary>
        public static bool AreMacrosIdentical(ShaderMacro[] macros1, ShaderMacro[] macros2)
        {
            if (macros1 == null)
                throw new ArgumentNullException("macros1");
            if (macros2 == null)
                throw new ArgumentNullException("macros2");
            if (macros1.Length != macros2.Length)
                return false;
            if (macros1.Length == 0)
                return true;

            // Find the same macros
            for (int index1 = 0; index1 < macros1.Length; ++index1)
            {
                bool found = false;
                for (int index2 = 0; index2 < macros2.Length; ++index2)
                {
                    if (macros1[index1] == macros2[index2])
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    return false;
                }
            }

            // All defines are identical
            return true;
        }

        /// <summary>
        /// Maps each shader stage to its shader model 5.0 target profile; Effect and Library get a
        /// profile too, even though they are compiled without an entry point. Any other value
        /// throws ArgumentException.
        /// </summary>
        public static string GetProfile(this Graphics.ShaderByteCodeType shaderByteCodeType)
        {
            switch (shaderByteCodeType)
            {
                case Graphics.ShaderByteCodeType.VertexShader:
                    return "vs_5_0";
                case Graphics.ShaderByteCodeType.HullShader:
                    return "hs_5_0";
                case Graphics.ShaderByteCodeType.DomainShader:
                    return "ds_5_0";
                case Graphics.ShaderByteCodeType.GeometryShader:
                    return "gs_5_0";
                case Graphics.ShaderByteCodeType.PixelShader:
                    return "ps_5_0";
                case Graphics.ShaderByteCodeType.ComputeShader:
                    return "cs_5_0";
                case Graphics.ShaderByteCodeType.Effect:
                    return "fx_5_0";
                case Graphics.ShaderByteCodeType.Library:
                    return "lib_5_0";
                default:
                    throw new ArgumentException("shaderByteCodeType", "This is not a valid shader type");
            }
        }

        /// <summary>
        /// Compiles a shader with the specified descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <returns>
        /// The byte code of the requested shader
        /// </returns>
        public static CompilationResult Compile(this Graphics.ShaderDescriptor descriptor, IFileSystem fileSystem, Include includeHandler = null)
        {
            // Reads the whole source file at descriptor.Path from the given file system; include
            // directives resolve only through includeHandler, which may be null.
            var textSource = fileSystem.ReadAllText(descriptor.Path);

            // Library and Effect targets use the overload without an entry point, so
            // descriptor.EntryPoint is ignored for them.
            if (descriptor.ShaderType == Graphics.ShaderByteCodeType.Library || descriptor.ShaderType == Graphics.ShaderByteCodeType.Effect)
            {
                return ShaderBytecode.Compile(textSource, descriptor.ShaderType.GetProfile(), ShaderFlags.OptimizationLevel3, EffectFlags.None, descriptor.Defines, includeHandler);
            }

            var vertexShaderByteCode = ShaderBytecode.Compile(textSource, descriptor.EntryPoint, descriptor.ShaderType.GetProfile(), ShaderFlags.OptimizationLevel3, EffectFlags.None, descriptor.Defines, includeHandler);

            return vertexShaderByteCode;
        }

        /// <summary>
        /// Compiles a shader with the specified descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <returns>
        /// The byte code of the requested shader
        /// </returns>
        public static CompilationResult CompileFromSource(this Graphics.ShaderDescriptor descriptor, Include includeHandler = null)
        {
            // Here descriptor.Path is passed to the compiler as the HLSL source text itself, not
            // as a file path.
            var textSource = descriptor.Path;

            if (descriptor.ShaderType == Graphics.ShaderByteCodeType.Library || descriptor.ShaderType == Graphics.ShaderByteCodeType.Effect)
            {
                return ShaderBytecode.Compile(textSource, descriptor.ShaderType.GetProfile(), ShaderFlags.OptimizationLevel3, EffectFlags.None, descriptor.Defines, includeHandler);
            }

            var vertexShaderByteCode = ShaderBytecode.Compile(textSource, descriptor.EntryPoint, descriptor.ShaderType.GetProfile(), ShaderFlags.OptimizationLevel3, EffectFlags.None, descriptor.Defines, includeHandler);

            return vertexShaderByteCode;
        }

    }
}
