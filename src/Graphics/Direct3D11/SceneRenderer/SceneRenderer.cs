/*
 * Chooses each frame between a forward and a deferred scene renderer, based on the render options,
 * and forwards calls to the chosen one. Both renderers are created up front and live for the whole
 * object. PrepareScene and RenderScene each pick the renderer again from the same option.
 */
using System;

using SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public class SceneRenderer : ISceneRenderer, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        SceneForwardRenderer forwardRenderer;

        SceneDefferedRenderer defferedRenderer;

        /// <summary>
        /// Holds the renderer picked by the latest PrepareScene or RenderScene call, and GetTexture
        /// asks that renderer.
        /// </summary>
        ISceneRenderer currentRenderer;

        public SceneRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            forwardRenderer = new SceneForwardRenderer(this.graphicsDevice);
            defferedRenderer = new SceneDefferedRenderer(graphicsDevice);
        }

        public void PrepareScene(SceneRenderData renderData)
        {
            // Forward is the default, and only RenderPath.Deferred switches away from it.
            currentRenderer = forwardRenderer;

            if (renderData.renderOptions.PrefferedRenderPath == RenderPath.Deferred)
                currentRenderer = defferedRenderer;

            currentRenderer.PrepareScene(renderData);
        }

        public Texture2dReadView RenderScene(SceneRenderData renderData)
        {
            currentRenderer = forwardRenderer;

            if (renderData.renderOptions.PrefferedRenderPath == RenderPath.Deferred)
                currentRenderer = defferedRenderer;

            return currentRenderer.RenderScene(renderData);
        }

        public Texture2dReadView GetTexture(SceneTextureKind kind)
        {
            return currentRenderer.GetTexture(kind);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref forwardRenderer);
            Utilities.SafeDispose(ref defferedRenderer);
        }
    }
}
