/*
 * Renders a spread of child layers with a render state pushed around them. SolidColor only stores
 * the children and the state and returns a command bound to Apply. Apply pushes the state onto the
 * graphics context, renders the children through the device's command encoder, then pops it again.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class RenderStateLayer
    {
        Direct3D11GraphicsDevice graphicsDevice;

        Spread<LayerRenderer.RenderLayerItem> parentLayers;
        RenderState renderState;

        public RenderStateLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// Renders the collection of parent layers.
        /// The render state is pushed on top of the graphics-context render-state stack.
        /// </summary>
        /// <param name="parentLayers">The layer collections to render.</param>
        /// <param name="renderState">The render state to apply.</param>
        /// <returns></returns>
        [Metadata("flt.library.graphics.direct3d11.layers.renderstate", "RenderState", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public LayerRenderer.RenderLayerItem SolidColor(
            Spread<LayerRenderer.RenderLayerItem> parentLayers,
            RenderState renderState)
        {
            // Stored for Apply; the returned command uses whatever the most recent call set.
            this.parentLayers = parentLayers;
            this.renderState = renderState;

            return LayerRenderer.RenderLayerItem.Command("Render State", Apply);
        }

        void Apply(LayerRenderer.RenderLayerContext layerContext)
        {
            // With a null state the children render under the current state and nothing is pushed.
            if (renderState != null)
                layerContext.GraphicsContext.PushState(renderState);

            LayerRenderer.RenderLayerExtensionMethods
                .RenderAll(parentLayers, graphicsDevice.CommandEncoder, layerContext);

            // Guarded by the same null check as the push, so the state stack stays balanced.
            if (renderState != null)
                layerContext.GraphicsContext.PopState();
        }
    }
}
