/*
 * Draws discs whose descriptors are already in a GPU structured buffer supplied by the caller,
 * with no CPU-side list. This stores the flags, the views and the point count and returns Apply as
 * a render command. Apply picks the standard or the RGBA pipeline, binds the views and draws. The
 * class does not create the buffers it draws from, so Dispose only returns the shader collection.
 */
using System;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11; 
using SharpDX;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
    [ServiceImporter]
    public class DiscRendererBuffer : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        DiscShaders shaders;

        /// <summary>
        /// colorIDasRGBA switches to the RGBA domain shader and skips the separate colour buffer.
        /// </summary>
        bool enabled, enableClipping, colorIDasRGBA;
        StructuredBufferReadView colorBufferView;
        /// <summary>
        /// The number of points drawn, taken directly from maxElements.
        /// </summary>
        int count;

        StructuredBufferReadView bufferReadView;

        public DiscRendererBuffer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DiscShaders>(Core.Graphics.SchaderCollectionStorage.Default);
        }

        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.layers.discrendererbuffer", "DiscBufferRenderer", "Direct3D11", SubCategory="RenderLayers", Author = "daldetro", Help = "")]
        public RenderLayerItem This([Default(true)]bool enabled, 
            [Default(false)]bool enableClipping, 
            [Default(false)]bool colorIDasRGBA,
            [Default(0x10000)]int maxElements, 
            StructuredBufferReadView dataBufferView,
            StructuredBufferReadView colorBufferView)
        {
            this.enabled = enabled;
            this.enableClipping = enableClipping;
            this.colorIDasRGBA = colorIDasRGBA;
            // The draw count is the limit itself, not a count of valid entries, so each of the
            // first maxElements entries is drawn.
            this.count = maxElements;

            this.bufferReadView = dataBufferView;
            this.colorBufferView = colorBufferView;

            return RenderLayerItem.Command("Disc Renderer Buffer", Apply );
        }

        private void Apply(RenderLayerContext layerContext)
        {
            if (this.enabled)
            {
                var context = layerContext.GraphicsContext;
                var worldMatrix = Matrix.Identity;
                // Descriptor positions are used as given, under an identity world matrix.
                layerContext.SetWorldMatrix(context, ref worldMatrix);
                context.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PatchListWith1ControlPoints);

                var options = new DiscShaders.ShaderSelectionOptions()
                {
                    EnableClipping = enableClipping
                };

                // RGBA mode leaves colour slot 1 unbound.
                if (colorIDasRGBA)
                {
                    context.SetPipelineState(shaders.GetPipelineRGBA(ref options));
                }
                else
                {
                    context.SetPipelineState(shaders.GetPipeline(ref options));
                    // The colour buffer is bound for the domain stage only.
                    context.ResourceBindings.AttachBufferReadView(colorBufferView, 1, ResourceBindingStageFlags.Domain);
                }
                
                context.ResourceBindings.AttachBufferReadView(bufferReadView, 0, ResourceBindingStageFlags.Vertex | ResourceBindingStageFlags.Hull | ResourceBindingStageFlags.Domain | ResourceBindingStageFlags.Geometry);
                context.DrawPoints(count, 0);
                // Runs in both modes so that slot 1 never stays bound after this command.
                context.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Domain);
            }
        }

        /// <summary>
        /// The views belong to the caller and are not disposed here.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
