/*
 * Per-object rendering switches: wireframe, disabled face culling, disabled frustum culling, and
 * the object's stencil material options.
 */
using SeldaVik.Core.Graphics;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)] // not visible to COM components
    public struct ObjectRenderOptions
    {
        public bool WireFrame;

        public bool DisableFaceCulling;
        public bool DisableFrustumCulling;

        public StencilMaterialOptions StencilOptions;
    }
}
