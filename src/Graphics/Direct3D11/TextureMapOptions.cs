/*
 * Holds independent boolean switches for material texture maps; a default-constructed value has
 * every field false, so it enables no map.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;
namespace SeldaVik.Graphics.Direct3D11 {
    /// <summary>
    /// One toggle per material texture map.
    /// </summary>
    public struct TextureMapOptions {
        public bool EmissiveEnabled;
        public bool DiffuseEnabled;
        public bool SpecularMetalEnabled;
        public bool RoughnessEnabled;
        public bool NormalMapEnabled;
    }
}
