/*
 * Adds Direct3D 11 lifecycle calls to a core vertex source: Prepare receives the layer context and
 * the chosen pixel shader, while Clean takes the layer context alone.
 */
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)] // not visible to COM components
    public interface IDirect3D11VertexSource : IVertexSource
    {
        void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader);
        void Clean(RenderLayerContext layerContext);

    }
}
