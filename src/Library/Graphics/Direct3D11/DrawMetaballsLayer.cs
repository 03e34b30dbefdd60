/*
 * Turns a structured buffer into a metaball volume render layer. SolidColor records the input
 * view, instance count and cubic flag in fields and returns a command bound to Draw. Draw later
 * hands these, together with the layer's volume write view, to one shared DrawMetaballs instance.
 * Because the state lives in fields between the two calls, the last SolidColor before rendering
 * decides what is drawn.
 */
using System;


using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.Algorithms;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DrawMetaballsLayer : IDisposable
    {
        /// <summary>
        /// Used only to construct the drawer.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;
        private DrawMetaballs drawer = null;

        private int instanceCount;
        private StructuredBufferReadView inputView;
        private bool cubic;

        public DrawMetaballsLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            this.graphicsDevice = graphicsDevice;
            this.drawer = new DrawMetaballs(this.graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.layers.drawmetaballs", "Metaballs", "RenderLayers", SubCategory = "Volume", Author = "daldetro", Help = "")]
        [Operator(false)]
        public LayerRenderer.RenderLayerItem SolidColor(RenderState renderState,
                                                        StructuredBufferReadView inputView,
                                                        int instanceCount,
                                                        bool cubic,
                                                        bool useInputViewCount = true)
        {
            this.inputView = inputView;
            // With useInputViewCount true and a view of 256 elements, 256 instances are drawn
            // whatever instanceCount says. With useInputViewCount false, or with a null view, the
            // passed instanceCount is kept, although Draw then skips drawing for a null view.
            this.instanceCount = useInputViewCount && (inputView != null) ? inputView.ElementCount : instanceCount;
            this.cubic = cubic;

            return LayerRenderer.RenderLayerItem.Command("Metaballs", this.Draw);
        }

        private void Draw(LayerRenderer.RenderLayerContext layerContext)
        {

            // A null input view leaves the volume untouched rather than drawing zero instances.
            if (this.inputView != null)
            {
                var ctx = layerContext.GraphicsContext;
                this.drawer.Apply(ctx, this.inputView, this.instanceCount, layerContext.VolumeWriteView, true, this.cubic);
            }
        }

        public void Dispose()
        {
            // Releases the drawer; the device is not owned by this layer and is left alone.
            Core.Utilities.SafeDispose(ref this.drawer);
        }

    }

}
