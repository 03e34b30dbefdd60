
/*
 * Seven shader resource kinds: two buffer layouts, four texture shapes and the sampler.
 */
namespace SeldaVik.Core.D3DCompiler.Reflection
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum ShaderResourceKind
    {
        StructuredBuffer,
        ByteAddressBuffer,
        Texture1D,
        Texture2D,
        Texture3D,
        TextureCube,
        Sampler       
    }
}
