/*
 * Builds a render-layer command that draws one geometry with the texture-coordinate shader
 * collection, using its alpha pipeline and two dynamic constant buffers. The constructor gets the
 * shaders, pipeline states and buffers once. SolidColor only caches its inputs in fields and
 * returns a command wrapping Draw, so the values are read when the layer renderer runs the
 * command, not when SolidColor is called. Draw binds the vertex-stage texture transform buffer and
 * the pixel-stage opacity buffer to slot 0, fills them, sets the world matrix and draws. Dispose
 * releases the shader collection and both buffers.
 */
using SeldaVik.Core;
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
    public class TextureCoordsLayer : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private GeometryBindingContext bindingContext;
        private PipelineState pipeline;
        private PipelineState pipelineAlpha;
        private TexcoordShaders uvShaders;
        private DynamicConstantBuffer texTransformBuffer;
        private DynamicConstantBuffer psBuffer;

        // cached input values
        private RenderState renderState;

        private Geometry geometry;
        private Matrix transform;
        private Matrix textureTransform;
        /// <summary>
        /// Only Y is ever assigned, so the pixel buffer receives X as 0 and Y as the opacity; for
        /// opacity 0.5 it holds (0, 0.5).
        /// </summary>
        private Vector2 opacity;


        public TextureCoordsLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            if (uvShaders == null)
            {
                uvShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexcoordShaders>(SchaderCollectionStorage.Default);
            }
            // Both calls write bindingContext, so it keeps the value from the alpha call, which is
            // the one Draw uses together with pipelineAlpha.
            pipeline = uvShaders.GetDrawUvPipelineState(out bindingContext);
            pipelineAlpha = uvShaders.GetDrawUvAlphaPipelineState(out bindingContext);
            texTransformBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
            psBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
        }

        /// <summary>
        /// Sets draw uv parameters
        /// </summary>
        /// <param name="renderState">link a render state node</param>
        /// <param name="geometry">the geometry</param>
        /// <param name="transform">a world transform matrix</param>
        /// <param name="textureTransform">transform matrix in space uv</param>
        /// <param name="opacity">the texture opacity</param>
        [Metadata("flt.library.graphics.direct3d11.layers.drawuv", "DrawUV", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public SeldaVik.Graphics.Direct3D11.LayerRenderer.RenderLayerItem SolidColor(RenderState renderState, Geometry geometry, Matrix transform, Matrix textureTransform, float opacity = 1f)
        {
            this.renderState = renderState;
            this.geometry = geometry;
            this.transform = transform;
            this.textureTransform = textureTransform;
            // The value is stored in the field and reaches the GPU only in Draw, so a later
            // SolidColor call changes what an already returned item draws.
            this.opacity.Y = opacity;
            return LayerRenderer.RenderLayerItem.Command("Draw Uv", Draw);
        }

        private void Draw(LayerRenderer.RenderLayerContext layerContext)
        {
            if (geometry != null)
            {
                var graphicsContext = layerContext.GraphicsContext;
                // If the geometry cannot be attached with this binding context, nothing is pushed,
                // bound or drawn.
                if (graphicsContext.TryAttachGeometry(geometry, bindingContext))
                {
                    // The push here is paired with the pop after the draw, inside the same branch,
                    // so the render state stack stays balanced.
                    if (renderState != null)
                        graphicsContext.PushState(renderState);
                    graphicsContext.SetPipelineState(pipelineAlpha);

                    // Both buffers share slot 0 but on different stages, vertex for the texture
                    // transform and pixel for the opacity.
                    graphicsContext.ResourceBindings.AttachConstantBuffer(texTransformBuffer, 0, ResourceBindingStageFlags.Vertex);
                    graphicsContext.ResourceBindings.AttachConstantBuffer(psBuffer, 0, ResourceBindingStageFlags.Pixel);

                    // Tiling and transposition are applied to a copy, so the cached field keeps
                    // the value given to SolidColor for every draw of the same item.
                    var texTransform = textureTransform;
                    TextureTiling.ApplyToMatrix(ref texTransform);
                    // Tiling is applied before the transpose, on the matrix as given, and only the
                    // transposed result is uploaded.
                    texTransform.Transpose();
                    graphicsContext.WriteConstantBuffer<Matrix>(texTransformBuffer, ref texTransform);
                    graphicsContext.WriteConstantBuffer<Vector2>(psBuffer, ref opacity);

                    // The cached field is passed by reference; the call receives the world matrix
                    // given to SolidColor.
                    layerContext.SetWorldMatrix(graphicsContext, ref transform);
                    geometry.Draw(graphicsContext);

                    if (renderState != null)
                        graphicsContext.PopState();
                }
            }
        }

        /// <summary>
        /// Releases the shader collection through the factory that created it and disposes both
        /// dynamic buffers.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(uvShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref texTransformBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref psBuffer);
        }
    }
}
