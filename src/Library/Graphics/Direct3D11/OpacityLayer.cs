/*
 * Wraps a spread of child layers in a command that renders them under an opacity setting. Do
 * stores the children, opacity and mode and returns a command bound to Apply. Apply pushes the
 * opacity onto the layer context, renders the children through the device's command encoder, then
 * pops it, so the setting covers only those children.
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
    public class OpacityLayer
    {
        Direct3D11GraphicsDevice graphicsDevice;

        Spread<LayerRenderer.RenderLayerItem> parentLayers;
        float opacity;
        OpacityOperationMode mode;

        public OpacityLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// Renders the collection of parent layers.
        /// The opacity is applied with the given operation mode.
        /// </summary>
        /// <param name="parentLayers">The layer collections to render.</param>
        /// <param name="opacity">The opacity to apply.</param>
        /// <param name="mode">The operation wherewith the opacity is applied.</param>
        [Metadata("flt.library.graphics.direct3d11.layers.opacity", "Opacity", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public LayerRenderer.RenderLayerItem Do(
            Spread<LayerRenderer.RenderLayerItem> parentLayers,
            float opacity = 1,
			OpacityOperationMode mode = OpacityOperationMode.Multiply
            )
        {
            // Only stored here; the returned command reads these fields when it runs, so the
            // latest call wins.
            this.parentLayers = parentLayers;
            this.opacity = opacity;
			this.mode = mode;

            return LayerRenderer.RenderLayerItem.Command("Layer Opacity", Apply);
        }


        void Apply(LayerRenderer.RenderLayerContext layerContext)
        {
            // Push and pop must stay paired around the children, or the opacity would carry into
            // layers rendered afterwards.
            layerContext.PushOpacity(layerContext.GraphicsContext, opacity, mode);

            LayerRenderer.RenderLayerExtensionMethods
                .RenderAll(parentLayers, graphicsDevice.CommandEncoder, layerContext);

            layerContext.PopOpacity(layerContext.GraphicsContext);
        }
    }

}
