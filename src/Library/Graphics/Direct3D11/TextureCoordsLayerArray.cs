/*
 * Builds a render-layer command that draws a spread of geometries, each with its own world matrix,
 * texture transform and opacity, through the texture-coordinate shaders. SolidColor caches the
 * spreads and flags, and the returned command's Draw works on them later. Draw takes the instance
 * count from SpreadUtilities.SpreadMax over the geometry and both transform spreads, sets the
 * pipeline, buffer bindings and render state once, then rewrites both constant buffers for each
 * instance before drawing its geometry. The screenSpace flag picks between the alpha and
 * screen-space pipelines, and applyAsTiling decides whether TextureTiling adjusts each texture
 * matrix.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class TextureCoordsLayerArray : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private GeometryBindingContext bindingContext;
        private PipelineState pipeline;
        private PipelineState pipelineAlpha;
        private PipelineState pipelineScreenSpace;
        private DynamicConstantBuffer texTransformBuffer;
        private DynamicConstantBuffer psBuffer;

        private TexcoordShaders uvShaders;

        // cached input values
        private RenderState renderState;

        private Spread<Geometry> geometry;
        private Spread<Matrix> transform;
        private Spread<Matrix> textureTransform;
        /// <summary>
        /// When true Draw uses the screen-space pipeline, otherwise the alpha pipeline.
        /// </summary>
        private bool screenSpace;
        /// <summary>
        /// When false the texture matrices are only transposed, not passed through TextureTiling.
        /// </summary>
        private bool applyAsTiling;
        /// <summary>
        /// Read per instance by index, but not counted in the instance total.
        /// </summary>
        private Spread<float> opacity;

        public TextureCoordsLayerArray(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            if (uvShaders == null)
            {
                uvShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexcoordShaders>(SchaderCollectionStorage.Default);
            }
            // Each call writes bindingContext, so it ends with the value from the screen-space
            // call, and Draw uses that one for every geometry whichever pipeline is chosen.
            pipeline = uvShaders.GetDrawUvPipelineState(out bindingContext);
            pipelineAlpha = uvShaders.GetDrawUvAlphaPipelineState(out bindingContext);
            pipelineScreenSpace = uvShaders.GetDrawUvAlpha_ScreenSpace_PipelineState(out bindingContext);
            texTransformBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
            psBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
        }

        /// <summary>
        /// Draw multiple geometries with uv transformations
        /// </summary>
        /// <param name="geometry">the geometry</param>
        /// <param name="transform">a world transform matrix</param>
        [Metadata("flt.library.graphics.direct3d11.layers.drawuvarray", "DrawUVArray", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public SeldaVik.Graphics.Direct3D11.LayerRenderer.RenderLayerItem SolidColor(
            RenderState renderState,
            Spread<Geometry> geometry,
            Spread<Matrix> transform,
            Spread<Matrix> textureTransform,
            bool screenSpace,
            [Default(true)] bool applyAsTiling,
            [Default(1f)] Spread<float> opacity)
        {
            this.renderState = renderState;
            this.geometry = geometry;
            this.transform = transform;
            this.textureTransform = textureTransform;
            this.screenSpace = screenSpace;
            this.applyAsTiling = applyAsTiling;
            this.opacity = opacity;
            return LayerRenderer.RenderLayerItem.Command("Draw Uv Array", Draw);
        }

        private void Draw(LayerRenderer.RenderLayerContext layerContext)
        {
            // Nothing is drawn unless the geometry and both transform spreads are non-null.
            if (geometry != null && transform != null && textureTransform != null)
            {
                // The opacity spread is left out, so its count has no effect on how many draws
                // happen.
                int instances = SpreadUtilities.SpreadMax(geometry, transform, textureTransform);

                var graphicsContext = layerContext.GraphicsContext;
                // The pipeline and both buffer bindings are set once here, before the render state
                // is pushed, and stay in place for the whole loop.
                graphicsContext.SetPipelineState(!screenSpace ? pipelineAlpha : pipelineScreenSpace);
                graphicsContext.ResourceBindings.AttachConstantBuffer(texTransformBuffer, 0, ResourceBindingStageFlags.Vertex);
                graphicsContext.ResourceBindings.AttachConstantBuffer(psBuffer, 0, ResourceBindingStageFlags.Pixel);

                if (renderState != null)
                    graphicsContext.PushState(renderState);

                for (int i = 0; i < instances; i++)
                {
                    // A geometry that fails to attach is skipped and the loop goes on with the
                    // next index.
                    if (graphicsContext.TryAttachGeometry(geometry[i], bindingContext))
                    {
                        // A copy of the element, so tiling and transposing never change the cached
                        // spread.
                        var sample = textureTransform[i];

                        if (applyAsTiling)
                            TextureTiling.ApplyToMatrix(ref sample);

                        sample.Transpose();
                        graphicsContext.WriteConstantBuffer<Matrix>(texTransformBuffer, ref sample);

                        // A fresh vector each instance: X stays 0 and Y carries this instance's
                        // opacity, e.g. opacity[2] = 0.3 writes (0, 0.3).
                        var psData = Vector2.Zero;
                        psData.Y = opacity[i];
                        graphicsContext.WriteConstantBuffer<Vector2>(psBuffer, ref psData);

                        // Copied to a local because SetWorldMatrix takes the matrix by reference.
                        var world = transform[i];
                        layerContext.SetWorldMatrix(graphicsContext, ref world);

                        geometry[i].Draw(graphicsContext);
                    }
                }
                // Popped once after the loop, matching the single push before it.
                if (renderState != null)
                    graphicsContext.PopState();
            }
        }

        /// <summary>
        /// Releases the shader collection and disposes both dynamic buffers.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(uvShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref texTransformBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref psBuffer);
        }
    }
}
