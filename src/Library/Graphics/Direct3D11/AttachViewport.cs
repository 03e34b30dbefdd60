/*
 * Wraps a spread of render layers in a command that can override the rasterizer viewport while
 * they draw. Do stores the layers, viewport and flag in fields and returns an item bound to Apply.
 * Apply saves the first bound viewport, optionally sets the stored one, renders the parent layers
 * through the device's command encoder, and then puts the saved viewport back.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class AttachViewport
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private Spread<RenderLayerItem> parentLayers;
        private ViewportF viewport;
        private bool enabled;

        public AttachViewport(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

        }

        [Metadata("flt.library.graphics.direct3d11.layers.attachviewport", "AttachViewport", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator]
        public RenderLayerItem Do(Spread<RenderLayerItem> parentLayers,  ViewportF viewport, bool enabled)
        {
            this.parentLayers = parentLayers;
            this.viewport = viewport;
            this.enabled = enabled;
            return RenderLayerItem.Command("Attach Viewport", Apply);
        }

        private void Apply(RenderLayerContext layerContext)
        {
            // The layer context's graphics context is used directly as a SharpDX device context to
            // reach the rasterizer stage.
            var ctx = (DeviceContext)layerContext.GraphicsContext;

            // Only viewport index 0 is saved and restored.
            var old = ctx.Rasterizer.GetViewports<ViewportF>()[0];
            
            // When disabled, the layers draw with the viewport that was already bound.
            if (this.enabled) ctx.Rasterizer.SetViewport(this.viewport);

            this.parentLayers.RenderAll(this.graphicsDevice.CommandEncoder, layerContext);
            
            // Restoring happens whether or not the override was applied, so the layers leave the
            // viewport as they found it.
            ctx.Rasterizer.SetViewport(old);
        }   
    }
}
