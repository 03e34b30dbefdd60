/*
 * PrepareScene and RenderScene both take the scene render data, and RenderScene returns the
 * resulting texture; GetTexture exposes depth, stencil or emissive textures by kind.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)] // not visible to COM components
    public interface ISceneRenderer
    {
        void PrepareScene(SceneRenderData renderData);
        Texture2dReadView RenderScene(SceneRenderData rendrData);
        Texture2dReadView GetTexture(SceneTextureKind kind);
    }
}
