/*
 * Wraps a geometry-shader distance-field drawer as a render layer. SolidColor stores the
 * generator, bounding-box transform and enabled flag on one shared drawer, then returns a named
 * command bound to Draw. The layer renderer later calls Draw with a context, so the settings from
 * the most recent SolidColor call are the ones drawn. Dispose releases the drawer.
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
    public class DistanceFieldGSLayer : IDisposable
    {
        /// <summary>
        /// Created once in the constructor and reconfigured by every SolidColor call instead of
        /// being recreated.
        /// </summary>
        DistanceFieldGeneratorGS drawer = null;
        bool enabled;

        public DistanceFieldGSLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            this.drawer = new DistanceFieldGeneratorGS(graphicsDevice);

        }

        [Metadata("flt.library.graphics.direct3d11.layers.buildsdfgs", "BuildSDF_GS", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public LayerRenderer.RenderLayerItem SolidColor(IPixelDistanceFieldGenerator generator,
                                                        SharpDX.Matrix transform,
                                                        bool enabled = true)
        {
            this.drawer.Generator = generator;
            this.drawer.BoundingBoxTransform = transform;
            this.enabled = enabled;

            // The command captures the Draw method, not the current values, so a later SolidColor
            // call made before rendering changes what this command draws.
            return LayerRenderer.RenderLayerItem.Command("Distance Field - GS",Draw);
        }
        private void Draw(LayerRenderer.RenderLayerContext layerContext)
        {
            // The enabled flag is checked at draw time, so disabling still yields a command, but
            // that command does nothing.
            if (!this.enabled) { return; }
            // Without a volume view there is no target depth to pass, so nothing is drawn; the
            // volume's Z size is handed to the drawer.
            if (layerContext.VolumeRenderView != null)
            {
                this.drawer.Draw(layerContext.GraphicsContext, layerContext.VolumeRenderView.Size.Z);
            }
        }
        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref this.drawer);
        }
    }
}
