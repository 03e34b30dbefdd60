/*
 * Turns a list of shader cache DTOs into a string and back. The static using brings the nested
 * types of VFSCachedShaderBuilder into scope.
 */
using static SeldaVik.Core.D3DCompiler.VFSCachedShaderBuilder;

namespace SeldaVik.Core.D3DCompiler
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IShaderCacheSerializer
    {
        string Serialize(System.Collections.Generic.List<ShaderCacheDTO> cache);
        System.Collections.Generic.List<ShaderCacheDTO> Deserialize(string data);
    }
}
