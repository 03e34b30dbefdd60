/*
 * Builds a render-layer command that draws one geometry with the object-space cubemap pipeline,
 * sampling a caller-supplied texture view in the pixel stage. The constructor only gets the
 * cubemap shader collection. Node caches its inputs and returns a command wrapping Draw. Draw
 * fetches the pipeline and binding context on every run, attaches the geometry with that context,
 * then pushes render state, sets pipeline, world matrix and texture before drawing. Dispose
 * releases the shader collection.
 */
using SeldaVik.Core;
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
    public class TextureCubeLayer : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private CubemapShaders shaders;

        // cached input values
        private RenderState renderState;

        private Geometry geometry;
        private Matrix transform;
        /// <summary>
        /// Bound to pixel slot 0 as given on each draw; Draw does no null check of its own.
        /// </summary>
        private Texture2dReadView textureReadView;

        public TextureCubeLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            if (shaders == null)
            {
                shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<CubemapShaders>(SchaderCollectionStorage.Default);
            }
        }

        /// <summary>
        /// Sets draw cube texture parameters
        /// </summary>
        /// <param name="renderState">link a render state node</param>
        /// <param name="geometry">the geometry</param>
        /// <param name="transform">a world transform matrix</param>
        [Metadata("flt.library.graphics.direct3d11.layers.drawcubetexture", "DrawCubeTexture", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public LayerRenderer.RenderLayerItem Node(RenderState renderState, Geometry geometry, Matrix transform, Texture2dReadView textureView)
        {
            this.renderState = renderState;
            this.geometry = geometry;
            this.textureReadView = textureView;
            this.transform = transform;

            return LayerRenderer.RenderLayerItem.Command("Draw Texture Cube", Draw);
        }

        private void Draw(LayerRenderer.RenderLayerContext layerContext)
        {
            if (geometry != null)
            {
                var graphicsContext = layerContext.GraphicsContext;
                GeometryBindingContext bindingContext;
                // Fetched anew on each Draw rather than cached; the binding context must come
                // first because TryAttachGeometry needs it.
                var pipeline = shaders.GetCubeMapObjectSpace(out bindingContext);
                // If attachment fails, no state is pushed and nothing is drawn.
                if (graphicsContext.TryAttachGeometry(geometry, bindingContext))
                {
                    if (renderState != null)
                        graphicsContext.PushState(renderState);

                    // The local pipeline is passed by reference.
                    graphicsContext.SetPipelineStateRef(ref pipeline);

                    layerContext.SetWorldMatrix(graphicsContext, ref transform);
                    // The texture goes to pixel slot 0 after the world matrix is set and before
                    // the draw call.
                    graphicsContext.ResourceBindings.AttachTextureReadView(textureReadView, 0, ResourceBindingStageFlags.Pixel);

                    geometry.Draw(graphicsContext);

                    // Pairs with the push above, so the render state stack is balanced only when
                    // the geometry attached.
                    if (renderState != null)
                        graphicsContext.PopState();
                }
            }
        }

        /// <summary>
        /// Releases the shader collection through the factory that created it.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
