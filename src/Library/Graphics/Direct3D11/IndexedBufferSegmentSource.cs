/*
 * Supplies line segments from a position buffer plus two index buffers that give each segment's
 * start and end point, with an optional per-point color buffer. This stores the views, and Enabled
 * requires all three of the position and index views. Attach binds the views to vertex slots and
 * picks one of four pipelines from the segment shader collection, depending on whether texture
 * coordinates are requested and whether color is present. Draw issues one point per segment.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Core.Collections;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
    [ServiceImporter]
    public class IndexedBufferSegmentSource : IDisposable, ISegmentSource
    {
        Direct3D11GraphicsDevice graphicsDevice;
        SegmentShaders shaders;

        StructuredBufferReadView positionView;
        StructuredBufferReadView fromIndexView;
        StructuredBufferReadView toIndexView;

        StructuredBufferReadView colorBufferView;

        /// <summary>
        /// Tells the renderer what this source produces: color only when a color buffer is set,
        /// extrusion allowed, and from/to point output.
        /// </summary>
        public LineSegmentSourceOptions Options
        {
            get => new LineSegmentSourceOptions()
            {
                EnableColor = colorBufferView != null,
                AllowExtrusion = true,
                OutputTopology = LineSegmentSourceOutputTopology.PointFromTo,
            };
        }

        public IndexedBufferSegmentSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SegmentShaders>(SeldaVik.Core.Graphics.SchaderCollectionStorage.Default);
        }

        [Metadata("flt.library.graphics.direct3d11.layers.indexbuffersegmentsource", "IndexedSource", "Direct3D11", SubCategory = "LineSegment", Author ="daldetro", Help = "")]
        [Operator(false)]
        public ISegmentSource This(
            StructuredBufferReadView positionView,
            StructuredBufferReadView fromIndexView,
            StructuredBufferReadView toIndexView,
            StructuredBufferReadView colorBuffer)
        {
            this.positionView   = positionView;
            this.fromIndexView  = fromIndexView;
            this.colorBufferView = colorBuffer;
            this.toIndexView   = toIndexView;
            return this;
        }

        public bool Enabled
        {
            get
            {
                // The color buffer is optional, so it plays no part in enabling the source.
                return positionView != null && toIndexView != null && fromIndexView != null;
            }
        }

        public void Attach(LayerRenderer.RenderLayerContext layerContext, ref LineSegmentRendererOptions options)
        {
            var l = layerContext.GraphicsContext;

            l.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PointList);
            l.ResourceBindings.AttachBufferReadView(positionView, 0, ResourceBindingStageFlags.Vertex);
            // The from and to index views go to slots 5 and 6, and color to slot 2, where the
            // indexed fetch mode expects them.
            l.ResourceBindings.AttachBufferReadView(fromIndexView,5, ResourceBindingStageFlags.Vertex);
            l.ResourceBindings.AttachBufferReadView(toIndexView,  6, ResourceBindingStageFlags.Vertex);

            if (colorBufferView != null)
            {
                l.ResourceBindings.AttachBufferReadView(colorBufferView, 2, ResourceBindingStageFlags.Vertex);
            }

            // Every variant uses the indexed separate-buffer fetch mode and passes through the
            // renderer's extrusion geometry shader and pixel shader; only the gradient and color
            // choices differ.
            if (options.GenerateTexCoord)
            {
                if (colorBufferView != null)
                    l.SetPipelineState(shaders.PositionColorGradient(SegmentShaders.FetchMode.FromTo_Indexed_SeparateBuffer, false, options.ExtrudeGeometryShader, options.PixelShader));
                else
                    l.SetPipelineState(shaders.PositionGradient(SegmentShaders.FetchMode.FromTo_Indexed_SeparateBuffer, false, options.ExtrudeGeometryShader, options.PixelShader));
            }
            else
            {
                if (colorBufferView != null)
                    l.SetPipelineState(shaders.PositionColor(SegmentShaders.FetchMode.FromTo_Indexed_SeparateBuffer, false, options.ExtrudeGeometryShader, options.PixelShader));
                else
                    l.SetPipelineState(shaders.PositionOnly(SegmentShaders.FetchMode.FromTo_Indexed_SeparateBuffer, false, options.ExtrudeGeometryShader, options.PixelShader));
            }
        }

        public void Draw( LayerRenderer.RenderLayerContext layerContext )
        {
            // One point is drawn per segment, with the count taken from SpreadMax over both index
            // views' element counts, so any difference in their lengths is resolved by that
            // helper.
            var indexviewSize = SpreadUtilities.SpreadMax(fromIndexView.ElementCount, toIndexView.ElementCount);
            layerContext.GraphicsContext.DrawPoints(indexviewSize, 0);

        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

    }
}
