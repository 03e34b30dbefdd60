/*
 * Filter over reflected shader data, giving a separate answer for each constant buffer and each
 * resource it is asked about.
 */
using SeldaVik.Core.D3DCompiler.Reflection;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Effects {
    public interface IShaderReflectionPredicate {
        bool TestConstantBuffer( ShaderConstantBuffer constantBuffer );
        bool TestResource( ShaderResource resource );
    }
}
