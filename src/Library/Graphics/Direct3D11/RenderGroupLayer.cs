/*
 * Combines any number of layer spreads into a single group item. Group stores the params array and
 * returns a group bound to Apply. Apply renders each spread in array order through the device's
 * command encoder, so later spreads render after earlier ones.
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
    public class RenderGroupLayer
    {
        Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Filled from the params argument; a call with no arguments stores an empty array and
        /// Apply renders nothing.
        /// </summary>
        Spread<LayerRenderer.RenderLayerItem>[] parentLayers;

        public RenderGroupLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// Renders the collection of parent layers.
        /// </summary>  
        /// <param name="parentLayers">The layer collections to render.</param>     
        /// <returns></returns>
        [Metadata("flt.library.graphics.direct3d11.layers.group", "Group", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public LayerRenderer.RenderLayerItem Group(params Spread<LayerRenderer.RenderLayerItem>[] parentLayers)
        {
            this.parentLayers = parentLayers;

            return LayerRenderer.RenderLayerItem.Group("Group", Apply);
        }

        void Apply(LayerRenderer.RenderLayerContext layerContext)
        {
            // Renders the spreads in the order they were passed.
            for (int i = 0; i < this.parentLayers.Length; i++)
            {
                LayerRenderer.RenderLayerExtensionMethods
                    .RenderAll(parentLayers[i], graphicsDevice.CommandEncoder, layerContext);
            }
        }
    }
}
