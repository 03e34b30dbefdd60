using SeldaVik.Core.D3DCompiler.Reflection;


#if SlimDX
using SlimDX;
#elif SharpDX
using SharpDX;
#endif

namespace SeldaVik.Graphics.Direct3D11.Effects
{
    public class DefaultShaderReflectionPredicate : IShaderReflectionPredicate
    {
        public bool TestConstantBuffer(ShaderConstantBuffer constantBuffer)
        {
            return true;
        }
        public bool TestResource(ShaderResource resource)
        {
            return true;
        }
    }
}
