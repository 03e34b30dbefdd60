using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// Selects one of the extra textures returned by GetTexture.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum SceneTextureKind
    {
        Depth,
        Stencil,
        Emissive
    }
}
