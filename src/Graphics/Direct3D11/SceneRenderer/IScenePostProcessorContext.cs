/*
 * Gives a post-processing unit what it reads: the graphics context, the camera, the current scene
 * texture, the normal, depth, stencil and emissive textures, and a read-only depth view. Units can
 * also publish a pooled render target under a shared-resource kind, so that other units can test
 * whether it is available and read it.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.Texture;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)] // not visible to COM components
    public interface IScenePostProcessorContext
    {
        Direct3D11GraphicsContext GraphicsContext { get; }
        Camera Camera { get; }
        Texture2dReadView CurrentTexture { get; }
        Texture2dReadView NormalTexture { get; }
        Texture2dReadView DepthTexture { get; }
        Texture2dReadView StencilTexture { get; }
        Texture2dReadView EmissiveTexture { get; }
        Texture2dDepthView ReadOnlyDepthTextureView { get; }

        void RegisterSharedResource(ScenePostProcessorSharedResourceKind resourceKind, ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc> resource);
        bool IsSharedResourceAvailable(ScenePostProcessorSharedResourceKind resourceKind);
        Texture2dReadView GetSharedResource(ScenePostProcessorSharedResourceKind resourceKind);
    }
}
