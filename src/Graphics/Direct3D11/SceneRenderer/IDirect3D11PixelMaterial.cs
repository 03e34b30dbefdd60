/*
 * Extends the core pixel material with Direct3D 11 hooks: Prepare and Clean run against a render
 * layer context, and GetPixelShader picks a shader from the vertex source result and the render
 * phase.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{

    [ComVisible(false)] // not visible to COM components
    public interface IDirect3D11PixelMaterial : IPixelMaterial
    {
        PixelShaderResource GetPixelShader(ref VertexSourceResult vertexSourceResult, RenderPhaseType renderPhase);

        void Prepare(RenderLayerContext layerContext);

        void Clean(RenderLayerContext layerContext);

    }

}
