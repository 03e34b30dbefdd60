/*
 * Brackets scene drawing into passes: a depth-only pass or a full pass is begun with nullable
 * clear values for color and depth, and EndPass closes the pass.
 */
using SharpDX;
using SharpDX.Direct3D11;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)] // not visible to COM components
    public interface ISceneFrameBuffer
    {
        void BeginDepthPass(Direct3D11GraphicsContext graphicsContext, float? clearDepthValue);
        void BeginPass(Direct3D11GraphicsContext graphicsContext, Color4? clearColor, float? clearDepthValue);
        void EndPass(Direct3D11GraphicsContext graphicsContext);
    }
}
