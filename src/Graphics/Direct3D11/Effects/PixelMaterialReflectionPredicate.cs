/*
 * Accepts every resource and every constant buffer except those bound at slots 11, 12 or 13, which
 * therefore get no user-facing properties.
 */
using SeldaVik.Core.D3DCompiler.Reflection;

namespace SeldaVik.Graphics.Direct3D11.Effects
{
    public class PixelMaterialReflectionPredicate : IShaderReflectionPredicate
    {
        public bool TestConstantBuffer(ShaderConstantBuffer constantBuffer)
        {
            return constantBuffer.BindSlot != 11
                   && constantBuffer.BindSlot != 12
                   && constantBuffer.BindSlot != 13;
        }

        public bool TestResource(ShaderResource resource)
        {
            return true;
        }
    }
}
