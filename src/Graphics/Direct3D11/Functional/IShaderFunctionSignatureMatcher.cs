/*
 * Tests a function's reflection data and returns whether it matches.
 */
using SeldaVik.Core.D3DCompiler.Reflection;

namespace SeldaVik.Graphics.Direct3D11.Functional
{
    public interface IShaderFunctionSignatureMatcher
    {
        bool Match(ShaderFunctionReflection functionReflection);
    }
}
