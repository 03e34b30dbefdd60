/*
 * Exposes a LineSegmentRenderer as a render-layer node. SolidColor keeps the enabled flag, render
 * state, segment source and extruder on the node. It writes colour, transform, gradient texture,
 * gradient sampler and gradient offset straight into the renderer's fields, then returns a
 * deferred command. When that command runs, Draw passes the source, extruder and render state to
 * the renderer, which does the actual work. The node owns the renderer: it creates it in the
 * constructor and disposes it in Dispose.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Draws line segment datas.
    /// </summary>
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LineSegmentRendererNode : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        LineSegmentRenderer renderer;

        bool enabled;
        RenderState renderState;
        ISegmentSource source;
        ISegmentExtruder extruder;

        public LineSegmentRendererNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
            this.renderer = new LineSegmentRenderer(graphicsDevice);
        }

        /// <summary>
        /// Draws a set of lines.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.layers.segments", "DrawLineSegments", "Direct3D11", SubCategory = "RenderLayers", Author = "jdoe", Help = "")]
        [Operator(false)]
        public RenderLayerItem SolidColor(
            [Default(true)]bool enabled,
            RenderState renderState,
            ISegmentSource source,
            ISegmentExtruder extruder,
            Matrix transform,
            Texture1dReadView gradientTexture,
            SamplerState gradientSampler,
            [Default(1.0f)]Color4 color,
            float gradientOffset)
        {
            this.enabled = enabled;
            this.renderState = renderState;
            this.source = source;
            this.extruder = extruder;
            
            // These values are stored on the shared renderer rather than on the node, so they stay
            // in effect until the next SolidColor call replaces them.
            renderer.color = color;
            renderer.transform = transform;
            renderer.textureReadView = gradientTexture;
            renderer.gradientOffset = gradientOffset;
            renderer.gradientSampler = gradientSampler;
            
            // No drawing happens here; the returned command calls Draw when the layer is rendered.
            return RenderLayerItem.Command("Draw Line Segments", this.Draw);
        }

        /// <summary>
        /// Nothing is drawn when the enabled flag is false; the renderer receives source, extruder and
        /// render state on every call.
        /// </summary>
        private void Draw(RenderLayerContext layerContext)
        {
            if (!enabled)
            {
                return;
            }
            renderer.Draw(layerContext, source, extruder, renderState);
            
        }

        public void Dispose()
        {
            // Disposing the node disposes the renderer it created; the source and extruder are not
            // disposed here.
            renderer.Dispose();
        }
    }

}
