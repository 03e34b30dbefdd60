/*
 * Settings struct that holds shader collection storage and a shader hot-reload flag.
 */
namespace SeldaVik.Core.Graphics
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct GraphicsDeviceConfiguration
    {
        public ShaderCollectionFactoryStorage ShaderCollectionStorage;

        public bool EnableShaderHotReload;
    }
}
