/*
 * Supplies Bezier curve segments to a line segment renderer through the ISegmentSource contract.
 * This stores the input buffers and settings and returns the same instance. Attach writes a
 * tessellation factor for the hull stage and binds the control-point buffer, and the optional
 * colour buffer, to the domain stage. It then sets a pipeline chosen from those inputs and the
 * renderer options. Draw issues one point per buffer element and unbinds the domain views. The
 * shader collection and the constant buffer live from construction until Dispose.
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
    public class BezierSegmentSource : IDisposable, ISegmentSource
    {
        Direct3D11GraphicsDevice graphicsDevice;
        BezierSegmentShaders shaders;
        /// <summary>
        /// Holds a Vector2 that is rewritten on each Attach: the tessellation factor and a constant
        /// 1.
        /// </summary>
        DynamicConstantBuffer cbFactor;

        StructuredBufferReadView bufferView;
        StructuredBufferReadView colorBufferView;

        /// <summary>
        /// Passed to shader selection as IsCubic.
        /// </summary>
        bool isCubic;
        float tesselationFactor;

        /// <summary>
        /// Reports colour support only when the last This call supplied a colour buffer; extrusion
        /// and line output are fixed.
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

        public BezierSegmentSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BezierSegmentShaders>(SchaderCollectionStorage.Default);
            this.cbFactor = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
        }

        /// <summary>
        /// Reconfigures this instance in place and returns it, so every reference returned earlier
        /// sees the new inputs. The settings take effect at the next Attach.
        /// </summary>
        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.layers.beziersegmentsource", "BezierSource", "Direct3D11", SubCategory="LineSegment", Author = "daldetro", Help = "")]
        public ISegmentSource This(StructuredBufferReadView bufferView, StructuredBufferReadView colorBuffer, bool isCubic=false, float tesselationFactor=16.0f)
        {
            this.bufferView = bufferView;
            this.colorBufferView = colorBuffer;
            this.tesselationFactor = tesselationFactor;

            this.isCubic = isCubic;
            return this;
        }

        #region ILineSegmentSource Members

        /// <summary>
        /// A null control-point buffer disables the source, and Attach then binds nothing.
        /// </summary>
        public bool Enabled
        {
            get { return (bufferView != null); }
        }

        public void Attach(LayerRenderer.RenderLayerContext layerContext, ref LineSegmentRendererOptions options)
        {
            if (bufferView != null)
            {
                var context = layerContext.GraphicsContext;
                // The hull stage reads this from constant slot 0; with the default factor the
                // buffer holds (16, 1).
                var factors = new Vector2(tesselationFactor, 1);
                context.WriteConstantBuffer(cbFactor, factors);

                // No vertex buffer or input layout is bound. Each drawn point becomes a
                // one-control-point patch, and the later stages read curve data from the bound
                // structured buffers.
                context.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PatchListWith1ControlPoints);
                context.ResourceBindings.AttachConstantBuffer(cbFactor, 0, ResourceBindingStageFlags.Hull);

                context.ResourceBindings.AttachBufferReadView(bufferView, 0, ResourceBindingStageFlags.Domain);
                // Slot 1 is bound only when a colour buffer exists, which matches the EnableColor
                // flag passed to shader selection below.
                if (colorBufferView != null) context.ResourceBindings.AttachBufferReadView(colorBufferView, 1, ResourceBindingStageFlags.Domain);

                // The variant follows the inputs: colour when a colour buffer exists, cubic from
                // the stored flag, and textured when the renderer options ask for texture
                // coordinates.
                var pipeline = shaders.GetPipeline(options, new BezierSegmentShaders.ShaderSelectionOptions()
                {
                     EnableColor = (colorBufferView != null),
                     IsCubic = isCubic,
                     IsTextured = options.GenerateTexCoord
                });
                context.SetPipelineState(pipeline);
            }
        }

        public void Draw(LayerRenderer.RenderLayerContext layerContext)
        {
            // Issues one point per element of the control-point buffer, so a 100-element buffer
            // draws 100 patches. It expects bufferView to be non-null, which is the condition
            // Enabled reports.
            layerContext.GraphicsContext.DrawPoints(bufferView.ElementCount, 0);
            // Clears domain slots 0 and 1 so these views do not stay bound for the next draw.
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Domain);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Hands the shader collection back to the factory that created it, then frees the constant
        /// buffer.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);

            Utilities.SafeDispose(ref cbFactor);
        }

        #endregion
    }
}
