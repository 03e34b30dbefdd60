/*
 * Feeds line segments to the segment renderer from three structured buffers: start points, end
 * points and optional colours. It draws one point per segment with no vertex buffer. This stores
 * the views and returns the object as an ISegmentSource. A caller reads Options and Enabled, calls
 * Attach to bind the buffers and pick a pipeline, and then calls Draw to issue the point draw,
 * which depends on the bindings Attach made.
 */
using System;
using System.Linq;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX.Direct3D;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Draws line segments from a geometry list.
    /// </summary>
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FromToBufferSegmentSource : IDisposable, ISegmentSource
    {
        Direct3D11GraphicsDevice graphicsDevice;
        SegmentShaders shaders;

        /// <summary>
        /// These views are bound to vertex-stage slots 0, 1 and 2 respectively.
        /// </summary>
        StructuredBufferReadView fromBufferView;
        StructuredBufferReadView toBufferView;
        StructuredBufferReadView colorBufferView;

        /// <summary>
        /// A new options value is built on every read, so it always reflects the buffers currently
        /// stored.
        /// </summary>
        public LineSegmentSourceOptions Options
        {
            get
            {
                LineSegmentSourceOptions result = new LineSegmentSourceOptions();
                // Colour output is enabled only when a colour buffer was supplied.
                result.EnableColor = colorBufferView != null;
                result.AllowExtrusion = true; //Can always be an extrusion
                // With this topology, each drawn point carries both endpoints of its segment.
                result.OutputTopology = LineSegmentSourceOutputTopology.PointFromTo;

                return result;
            }
        }

        public FromToBufferSegmentSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SegmentShaders>(SchaderCollectionStorage.Default);
        }

        /// <summary>
        /// Creates a source with two given strutred buffers.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.layers.buffersegmentsource", "BufferSource", "Direct3D11", SubCategory = "LineSegment", Author = "jdoe", Help = "")]
        [Operator(false)]
        public ISegmentSource This(StructuredBufferReadView fromBufferView, StructuredBufferReadView toBufferView, StructuredBufferReadView colorBuffer)
        {
            this.fromBufferView = fromBufferView;
            this.colorBufferView = colorBuffer;
            this.toBufferView = toBufferView;
            return this;
        }

        /// <summary>
        /// Both position buffers are required; the colour buffer is optional.
        /// </summary>
        public bool Enabled { get { return fromBufferView != null && toBufferView != null; } }

        public void Attach(RenderLayerContext layerContext, ref LineSegmentRendererOptions options)
        {
            // Attach binds nothing and sets no pipeline unless both position buffers are present.
            if (this.fromBufferView != null && this.toBufferView != null)
            {
                var context = layerContext.GraphicsContext;
  
                // No input layout is used. The vertex stage reads the structured buffers bound
                // below, and points are the primitive topology.
                context.AttachNullLayout(PrimitiveTopology.PointList);

                context.ResourceBindings.AttachBufferReadView(fromBufferView, 0, ResourceBindingStageFlags.Vertex);
                context.ResourceBindings.AttachBufferReadView(this.toBufferView, 1, ResourceBindingStageFlags.Vertex);             

                if (this.colorBufferView != null)
                {
                    context.ResourceBindings.AttachBufferReadView(this.colorBufferView, 2, ResourceBindingStageFlags.Vertex);           
                }

                // Two flags choose among four pipelines: whether texture coordinates are generated
                // and whether a colour buffer exists. Each pipeline also receives the extruding
                // geometry shader and the pixel shader from the renderer options.
                if (options.GenerateTexCoord)
                {
                    if (this.colorBufferView != null)
                    {
                        context.SetPipelineState( shaders.PositionColorGradient(SegmentShaders.FetchMode.FromTo_SeparateBuffers, false, options.ExtrudeGeometryShader, options.PixelShader));
                    }
                    else
                    {
                        context.SetPipelineState(shaders.PositionGradient(SegmentShaders.FetchMode.FromTo_SeparateBuffers, false, options.ExtrudeGeometryShader, options.PixelShader));
                    }
                }
                else
                {
                    if (this.colorBufferView != null)
                    {
                        context.SetPipelineState(shaders.PositionColor(SegmentShaders.FetchMode.FromTo_SeparateBuffers, false, options.ExtrudeGeometryShader, options.PixelShader));
                    }
                    else
                    {
                        context.SetPipelineState(shaders.PositionOnly(SegmentShaders.FetchMode.FromTo_SeparateBuffers, false, options.ExtrudeGeometryShader, options.PixelShader));
                    }
                }
            }
        }

        public void Draw(RenderLayerContext layerContext)
        {
            var context = layerContext.GraphicsContext;
            // The point count comes from SpreadMax over the two buffers' element counts, and each
            // point stands for one segment.
            int count = Core.Collections.SpreadUtilities.SpreadMax(this.fromBufferView.ElementCount, this.toBufferView.ElementCount);
            context.DrawPoints(count, 0);
        }

        public void Dispose()
        {
            // Only the shader collection is released; the buffer views come in through This and
            // are not disposed here.
            graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }

    }
}
