/*
 * Enabled stores a flag and a layer spread in fields and returns a group item whose Apply
 * callback, run later, reads those fields and renders the layers through the device's command
 * encoder. Because each Enabled call overwrites the fields, Apply always uses the most recently
 * stored values.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using System;
using System.Runtime.InteropServices;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Renders layers only while enabled; when disabled nothing is encoded.
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class RenderEnabledLayer
    {
        
        private Direct3D11GraphicsDevice graphicsDevice;
        private bool enabled;
        private Spread<RenderLayerItem> parentLayers;

        /// <summary>
        /// A null device is rejected here because Apply needs its command encoder.
        /// </summary>
        public RenderEnabledLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

        }

        [Metadata("flt.library.graphics.direct3d11.layers.enabled", "Enabled", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator]
        public RenderLayerItem Enabled([Order(500000)] bool enabled, Spread<RenderLayerItem> parentLayers)
        {

            this.enabled = enabled;
            this.parentLayers = parentLayers;
            
            // Nothing is rendered during this call; the returned item only references Apply.
            return RenderLayerItem.Group("Enabled", Apply);
        }

        private void Apply(RenderLayerContext layerContext)
        {
            if (enabled)
            {
                // A null spread renders nothing instead of throwing.
                if (this.parentLayers == null) return;
                // The caller's layer context is passed through unchanged to every parent layer.
                this.parentLayers.RenderAll(this.graphicsDevice.CommandEncoder, layerContext);
            }
         }   
    }
}
