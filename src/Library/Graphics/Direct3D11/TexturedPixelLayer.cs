/*
 * Builds a render-layer command that draws one geometry through the pipeline returned by
 * GetPipelineState_Load, passing a tint color and integer texel offsets to the pixel shader in one
 * constant buffer. SolidColor caches the inputs; the returned command's Draw packs color and
 * offsets into the private cbuffer struct, scales its alpha by the layer opacity, uploads it, and
 * binds texture, buffer and sampler to pixel slot 0 before drawing. A null sampler is replaced by
 * the device's LinearMirror preset. Dispose releases the shaders and the buffer.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class TexturedPixelLayer : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private GeometryBindingContext bindingContext;
        private PipelineState pipeline;
        private DynamicConstantBuffer colorBuffer;
        private TexturedShaders shaders;

        // cached input values
        private RenderState renderState;

        private Geometry geometry;
        private SamplerState samplerState;
        private Matrix transform;
        /// <summary>
        /// Texel offsets written as the integer fields ox and oy of the pixel constant buffer.
        /// </summary>
        private int offsetX;
        private int offsetY;
        private Texture2dReadView textureReadView;
        private Color4 color;
        
        public TexturedPixelLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            if (shaders == null)
            {
                shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexturedShaders>(SchaderCollectionStorage.Default);
            }
            pipeline = shaders.GetPipelineState_Load(out bindingContext);
            // Sized from the cbuffer struct, so changing its fields changes what the pixel shader
            // receives in slot 0.
            colorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();
        }

        /// <summary>
        /// Sets load pipeline parameters
        /// </summary>
        /// <param name="renderState">link a render state node</param>
        /// <param name="geometry">the geometry</param>
        /// <param name="transform">a world transform matrix</param>
        /// <param name="offsetX">the texture offset x in texel space</param>
        /// <param name="offsetY">the texture offset y in texel space</param>
        [Metadata("flt.library.graphics.direct3d11.layers.drawtexturedload", "DrawTexturedPixel", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public LayerRenderer.RenderLayerItem SolidColor(RenderState renderState, Geometry geometry, Matrix transform, Texture2dReadView textureView, SamplerState samplerState, [Default(1f)] Color4 color, int offsetX, int offsetY)
        {
            this.renderState = renderState;
            this.geometry = geometry;
            this.color = color;
            this.textureReadView = textureView;
            this.transform = transform;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.samplerState = samplerState;

            return LayerRenderer.RenderLayerItem.Command("Draw Textured Screen Space", Draw);
        }

        private void Draw(LayerRenderer.RenderLayerContext layerContext)
        {
            if (geometry != null)
            {
                var graphicsContext = layerContext.GraphicsContext;
                // Nothing is pushed or bound if the geometry cannot be attached with this binding
                // context.
                if (graphicsContext.TryAttachGeometry(geometry, bindingContext))
                {
                    if (renderState != null)
                        graphicsContext.PushState(renderState);
                    graphicsContext.SetPipelineState(pipeline);
                    layerContext.SetWorldMatrix(graphicsContext, ref transform);

                    // Built fresh each draw: offsetX 3 and offsetY -2 give ox 3 and oy -2, and a
                    // color alpha of 1 with layer opacity 0.25 uploads alpha 0.25.
                    cbuffer psData = new cbuffer { color = color, ox = offsetX, oy = offsetY };
                    psData.color.Alpha *= layerContext.Opacity;
                    graphicsContext.WriteConstantBuffer<cbuffer>(colorBuffer, ref psData);

                    // The texture, constant buffer and sampler each use pixel slot 0, bound after
                    // the buffer contents are written.
                    graphicsContext.ResourceBindings.AttachTextureReadView(textureReadView, 0, ResourceBindingStageFlags.Pixel);
                    graphicsContext.ResourceBindings.AttachConstantBuffer(colorBuffer, 0, ResourceBindingStageFlags.Pixel);

                    // Falls back to the device's LinearMirror preset when no sampler is given.
                    if (samplerState != null)
                        graphicsContext.ResourceBindings.AttachSampler(samplerState, 0, ResourceBindingStageFlags.Pixel);
                    else
                        graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearMirror), 0, ResourceBindingStageFlags.Pixel);

                    geometry.Draw(graphicsContext);

                    // Pairs with the push above, inside the same attached-geometry branch.
                    if (renderState != null)
                        graphicsContext.PopState();
                }
            }
        }

        /// <summary>
        /// Releases the shader collection and disposes the constant buffer.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            SeldaVik.Core.Utilities.SafeDispose(ref colorBuffer);
        }

        /// <summary>
        /// Laid out in field order, the four floats of the color followed by ox and oy, and
        /// uploaded whole into colorBuffer.
        /// </summary>
        private struct cbuffer
        {
            public Color4 color;
            public int ox;
            public int oy;
        }
    }
}
