using System.Collections.Concurrent;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
 
namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    /// <summary>
    /// Contains sorted layers for a single pass.
    /// </summary>
    public struct LayerRenderPass
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private FrameBufferView frameBuffer;
        private RenderPhaseType renderPhaseType;
        private Camera camera;
        private Spread<RenderLayerItem> activeLayers;
        private RenderState renderState;
 
        /// <summary>
        /// Initializes a new readonly LayerRenderPass
        /// </summary>
        /// <param name="graphicsDevice">Graphics device to use</param>
        /// <param name="frameBuffer">Frame buffer to use</param>
        /// <param name="renderPhaseType">Render-Phase to use</param>
        /// <param name="camera">Camera to use for rendering. May be null, in which case no camera is pushed.</param>
        /// <param name="activeLayers">Graphical layers to render</param>
        /// <param name="renderState">Render state to use, may be null</param>
        public LayerRenderPass(Direct3D11GraphicsDevice graphicsDevice, FrameBufferView frameBuffer, RenderPhaseType renderPhaseType, Camera camera, Spread<RenderLayerItem> activeLayers, RenderState renderState = null)
        {
            this.frameBuffer = frameBuffer;
            this.renderPhaseType = renderPhaseType;
            this.camera = camera;
            this.activeLayers = activeLayers;
            this.renderState = renderState;
            this.graphicsDevice = graphicsDevice;
        }
 
        /// <summary>
        /// Begins the render pass
        /// </summary>
        /// <param name="graphicsContext">Graphics context to use for rendering</param>
        public void Apply(Direct3D11GraphicsContext graphicsContext, RenderLayerContext layerContext)
        {
            // Layers read the phase while rendering, so it must be set before RenderAll.
            layerContext.RenderPhase = renderPhaseType;
            layerContext.GraphicsContext.PushFrameBuffer(frameBuffer);
            if (renderState != null)
            {
                layerContext.GraphicsContext.PushState(renderState);
            }
            if (camera != null)
            {
                layerContext.PushCamera(graphicsContext, camera);
            }
 
            this.activeLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);
 
 
            // Pops run in the same order as the pushes, not reversed, but each stack is separate,
            // so it only matters if those stacks interact.
            layerContext.GraphicsContext.PopFrameBuffer();
            if (renderState != null)
            {
                layerContext.GraphicsContext.PopState();
            }
            if (camera != null)
            {
                layerContext.PopCamera(graphicsContext);
            }
        }
    }
}
