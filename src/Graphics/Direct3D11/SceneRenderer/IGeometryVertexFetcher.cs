/*
 * For a given set of geometry renderer options, supplies the binding context and the vertex shader
 * that fetches the geometry's vertices.
 */
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX.Direct3D;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)] // not visible to COM components
    public interface IGeometryVertexFetcher
    {
        GeometryBindingContext GetBindingContext(GeometryRendererOptions rendererOptions);
        VertexShaderResource GetVertexfetcher(GeometryRendererOptions rendererOptions);
    }
}
