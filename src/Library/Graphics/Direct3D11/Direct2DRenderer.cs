/*
 * Draws Direct2D content onto the render target that the layer context currently uses, as one
 * group in a layer tree. Enabled stores the flag and the delegates and returns a group item bound
 * to Apply. Apply wraps the current render view's texture as a Direct2D bitmap and keeps that
 * bitmap while the view stays the same. It then runs each delegate through an ImmediateRenderer
 * between Begin and End, and afterwards reapplies the Direct3D frame buffer.
 */
using SharpDX.Direct2D1;
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct2D;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX.Direct3D;
using fi = SeldaVik;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class Direct2DRenderer
    {
        private Direct2DRenderContext d2dContext;
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Built once from the Direct2D context and reused for every Apply.
        /// </summary>
        private ImmediateRenderer renderer;
        private bool enabled;
        private Spread<RenderDelegate> parentLayers;
        /// <summary>
        /// Cached bitmap over the texture behind renderView, recreated only when the render view
        /// changes.
        /// </summary>
        private Bitmap bitmap;
        private Texture2dRenderView renderView;

        public Direct2DRenderer(Direct2DRenderContext d2dContext, Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.d2dContext = d2dContext;
            this.renderer = new ImmediateRenderer(d2dContext);
        }

        [Metadata("flt.library.graphics.direct2d.layers.d2dcontext", "Direct2DRenderer", "Direct2D", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator]
        public RenderLayerItem Enabled([Order(500000)] bool enabled, Spread<RenderDelegate> parentLayers)
        {
            this.enabled = enabled;
            this.parentLayers = parentLayers;


            // Returned as a group rather than a command, unlike the other layer items in this
            // folder.
            return RenderLayerItem.Group("Direct2d", Apply);
        }

        private void Apply(RenderLayerContext layerContext)
        {
            if (this.enabled && parentLayers != null)
            {

                if (this.bitmap != null)
                {
                    var newView = layerContext.RenderView;
                    // A different target texture makes the cached bitmap stale, so it is disposed
                    // and recreated below.
                    if (this.renderView != newView)
                    {
                        this.bitmap.Dispose();
                        this.bitmap = null;
                    }
                    this.renderView = newView;
                }

                this.renderView = layerContext.RenderView;

                if (this.bitmap == null)
                {
                    // The texture is queried as a DXGI surface so that Direct2D can draw into it,
                    // and the surface is disposed once the bitmap exists.
                    using (var surface = this.renderView.ParentTexture.QueryInterface<SharpDX.DXGI.Surface>())
                    {
                        this.bitmap = d2dContext.CreateBitmap(surface, SharpDX.DXGI.Format.B8G8R8A8_UNorm, false);
                    }
                }

                renderer.Begin(this.bitmap);
                {
                    // Null slices are skipped, so a spread with gaps still draws the delegates
                    // that are present.
                    for (int i = 0; i < parentLayers.SliceCount; ++i)
                    {
                        if (parentLayers[i] != null)
                            parentLayers[i](renderer);
                    }
                }
                renderer.End();

                // After Direct2D has drawn into the texture, the graphics context's current frame
                // buffer is applied again for the Direct3D layers that follow.
                graphicsDevice.GraphicsContext.ApplyCurrentFrameBuffer();
            }
        }
    }
}
