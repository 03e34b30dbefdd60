/*
 * Supplies curve segments to a line segment renderer from separate start and end buffers, a length
 * buffer, a colour buffer and a length texture. This stores the inputs and returns the same
 * instance. Attach writes the tessellation factor for the hull stage and binds all five views plus
 * a linear clamp sampler to the domain stage. It then sets a pipeline chosen from the colour flag
 * and the renderer's texture coordinate option. Draw issues a fixed number of points and unbinds
 * the views.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using Resource = SharpDX.Direct3D11.Resource;
using System.Runtime.InteropServices;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
    [ServiceImporter]
    public class CurveSegmentSource : IDisposable, ISegmentSource
    {
        Direct3D11GraphicsDevice graphicsDevice;
        CurveSegmentShaders shaders;
        DynamicConstantBuffer cbFactor;

        StructuredBufferReadView fromBufferView;
        StructuredBufferReadView toBufferView;

        StructuredBufferReadView lengthBufferView;
        StructuredBufferReadView colorBufferView;

        /// <summary>
        /// Sampled in the domain stage through the linear clamp sampler bound at sampler slot 0.
        /// </summary>
        Texture1dReadView lengthTextureView;

        /// <summary>
        /// The number of points drawn. It comes from This, not from any buffer length, and defaults
        /// to 32.
        /// </summary>
        int elementCount;
        float tesselationFactor;

        /// <summary>
        /// Reports colour support only when a colour buffer was supplied; extrusion and line output
        /// are fixed.
        /// </summary>
        public LineSegmentSourceOptions Options
        {
            get
            {
                return new LineSegmentSourceOptions()
                {
                    EnableColor = colorBufferView != null,
                    AllowExtrusion = true,
                    OutputTopology = LineSegmentSourceOutputTopology.Line
                };
            }
        }

        public CurveSegmentSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<CurveSegmentShaders>(SchaderCollectionStorage.Default);
            this.cbFactor = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
        }

        /// <summary>
        /// Replaces all inputs on this instance and returns it. Nothing is validated here, and
        /// changes apply from the next Attach.
        /// </summary>
        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.layers.curvesegmentsource", "CurveSource", "Direct3D11", SubCategory="LineSegment", Author = "daldetro", Help = "")]
        public ISegmentSource This(StructuredBufferReadView fromBufferView,
            StructuredBufferReadView toBufferView,
            StructuredBufferReadView lengthBufferView,
            StructuredBufferReadView colorBufferView, 
            Texture1dReadView lengthTextureView, 
            int elementCount = 32, float tesselationFactor=16.0f)
        {
            this.fromBufferView      = fromBufferView;
            this.toBufferView        = toBufferView;
            this.lengthBufferView    = lengthBufferView;
            this.colorBufferView     = colorBufferView;
            this.lengthTextureView   = lengthTextureView;
            this.tesselationFactor   = tesselationFactor;
            this.elementCount        = elementCount;
            return this;
        }

        #region ILineSegmentSource Members

        /// <summary>
        /// Only the start buffer decides whether the source is enabled; the other views are not
        /// checked.
        /// </summary>
        public bool Enabled
        {
            get { return fromBufferView != null; }
        }

        public void Attach(LayerRenderer.RenderLayerContext layerContext, ref LineSegmentRendererOptions options)
        {
            if (fromBufferView != null)
            {
                var context = layerContext.GraphicsContext;
                // Holds (tesselationFactor, 1), for example (16, 1) by default, for hull-stage
                // constant slot 0.
                var factors = new Vector2(tesselationFactor, 1);
                context.WriteConstantBuffer(cbFactor, factors);

                // No vertex input is bound; each point becomes a one-control-point patch, and the
                // curve data is read from the structured buffers bound below.
                context.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PatchListWith1ControlPoints);
                context.ResourceBindings.AttachConstantBuffer(cbFactor, 0, ResourceBindingStageFlags.Hull);

                // Domain-stage slot layout: 0 start, 1 end, 2 length, 3 colour, 4 length texture.
                context.ResourceBindings.AttachBufferReadView(fromBufferView, 0, ResourceBindingStageFlags.Domain);
                context.ResourceBindings.AttachBufferReadView(toBufferView, 1, ResourceBindingStageFlags.Domain);

                context.ResourceBindings.AttachBufferReadView(lengthBufferView, 2, ResourceBindingStageFlags.Domain);
                // The colour view is bound even when it is null; the shader selection below sets
                // EnableColor only when it is present.
                context.ResourceBindings.AttachBufferReadView(colorBufferView, 3, ResourceBindingStageFlags.Domain);

                context.ResourceBindings.AttachTextureReadView(lengthTextureView, 4, ResourceBindingStageFlags.Domain);
                // The linear clamp sampler preset is fetched from the device render states on
                // every Attach.
                context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Domain);

                // There is no cubic option here; only colour and texture coordinates choose the
                // variant.
                var pipeline = shaders.GetPipeline(options, new CurveSegmentShaders.ShaderSelectionOptions()
                {
                     EnableColor = (colorBufferView != null),
                     IsTextured = options.GenerateTexCoord
                });
                context.SetPipelineState(pipeline);
            }
        }

        public void Draw(LayerRenderer.RenderLayerContext layerContext)
        {
            // Draws elementCount points whatever the buffer sizes are, so the default of 32 issues
            // 32 patches.
            layerContext.GraphicsContext.DrawPoints(elementCount, 0);
            // Clears domain slots 0 through 4, which covers every view bound in Attach; the
            // sampler stays bound.
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 5, ResourceBindingStageFlags.Domain);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Hands the shader collection back to its factory, then frees the constant buffer.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);

            Utilities.SafeDispose(ref cbFactor);
        }

        #endregion
    }
}
