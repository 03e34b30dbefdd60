/*
 * Wraps a spread of render layers in a command that draws them with a given camera pushed on the
 * layer context. Do only records its inputs in fields and returns an item bound to Apply, so Apply
 * uses whatever the most recent Do call stored. Apply pushes the camera, renders the parent layers
 * through the device's command encoder, and then pops the camera.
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
    public class AttachCameraLayer
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private Spread<RenderLayerItem> parentLayers;
        private Camera camera;
        private Camera defaultCamera = new Camera();

        public AttachCameraLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.layers.attachcamera", "AttachCamera", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator]
        public RenderLayerItem Do(Spread<RenderLayerItem> parentLayers, Camera camera, bool defaultIfNull)
        {
            this.parentLayers = parentLayers;
            this.camera = camera;
            // With defaultIfNull false and no camera supplied, this.camera stays null, and Apply
            // then renders the layers without any push or pop.
            if (defaultIfNull) this.camera = this.camera == null ? this.defaultCamera : this.camera;
            return RenderLayerItem.Command("Attach Camera", Apply);
        }

        private void Apply(RenderLayerContext layerContext)
        {
            // Push and pop sit behind the same null test, so the camera stack stays balanced.
            if (this.camera != null) layerContext.PushCamera(layerContext.GraphicsContext, this.camera);
            this.parentLayers.RenderAll(this.graphicsDevice.CommandEncoder, layerContext);
            if (this.camera != null) layerContext.PopCamera(layerContext.GraphicsContext);
        }
    }
}
