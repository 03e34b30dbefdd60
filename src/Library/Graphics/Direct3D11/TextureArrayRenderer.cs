using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Renderer that renders a list of render layers into a texture array
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class TextureArrayRenderer : IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private RenderLayerContext layerContext;

        private Texture2dRenderView[] slicesRenderViews;
        private readonly Spread<Texture2dReadView> slicesReadViews = new Spread<Texture2dReadView>();
        private Texture2dRenderView renderView;
        private Texture2dReadView readView;

        private FrameBufferView frameBuffer;

        /// <summary>
        /// Creates a new instance of a TextureArrayRenderer
        /// </summary>
        public TextureArrayRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
            layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsDevice.GraphicsContext);
        }

        /// <summary>
        /// Renders a list of layers to a texture array 
        /// </summary>
        /// <param name="renderLayers">The layers to render, on top of each other</param>
        /// <param name="clearColor">The color to clear before drawing</param>
        /// <param name="doClear">True, to clear, then draw. False to preserve the previous frame</param>
        /// <param name="width">The width of the render target</param>
        /// <param name="height">the height of the render target</param>
        /// <param name="sliceCount">How many slices the result texture will have</param>
        /// <param name="format">The format of the render target</param>
        /// <param name="generateMipChain">True if mip levels should be generated</param>
        /// <param name="sliceViews">Slice views for rendering in a texture array in a shader. Not all provided extension methods take these views as for use in a complete shader resource</param>
        [Metadata("flt.library.graphics.direct3d11.renderers.texturearrayrenderer", "RenderTextureArray", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public Texture2dReadView Render([Order(2)]out Spread<Texture2dReadView> sliceViews, Spread<RenderLayerItem> renderLayers, Color4 clearColor, bool doClear = true, int width = 1280, int height = 720,
            int sliceCount = 8, Format format = Format.R8G8B8A8_UNorm, bool generateMipChain = false)
        {
            // Any change in format, size, slice count or mip setting forces all views to be
            // recreated. The mip test compares whether the current view has more than one level
            // with the requested flag, so a single-level texture counts as "no mip chain".
            var resize = readView == null ||
                     readView.Format != format ||
                     readView.Size.Width != width ||
                     readView.Size.Height != height ||
                     readView.ArraySize != sliceCount ||
                     (readView != null && readView.MipLevels > 1) != generateMipChain;

            // resources must be recreated
            if (readView != null && resize)
            {
                // Runs only when views exist and no longer match. It leaves readView null, so the
                // creation block below runs in the same call.
                ReleaseResources();
            }
            // resources are missing: create them
            if (readView == null)
            {
                // create main rt
                using (var rendertarget = graphicsDevice.ResourceFactory.CreateRenderTargetArray(new Size2(width, height), sliceCount, format, generateMipChain))
                {
                    // create read and render views so that they can be extracted
                    readView = rendertarget.AcquireReadView();
                    // The views are acquired inside the using block, so they must stay valid after
                    // the render target is disposed. They are the only handles kept, and
                    // ReleaseResources frees them.
                    renderView = rendertarget.AcquireRenderView();

                    // The per-slice render views are kept only so they can be released later.
                    // Drawing goes through the whole-array renderView.
                    slicesRenderViews = rendertarget.GetIndividualSliceRenderViews();
                    // The same slicesReadViews instance is refilled rather than replaced, so a
                    // spread handed out earlier through sliceViews sees the new views.
                    slicesReadViews.AssignFrom(rendertarget.GetIndividualSliceReadViews());

                    frameBuffer = new FrameBufferView(renderView);
                }
            }

            // Set on every call, because the context is shared across frames and the views may
            // have been recreated above.
            layerContext.RenderView = renderView;

            // Begin
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Render Texture Array - Prepare", ctx =>
            {
                // Runs later, when the encoder executes, so width, height, doClear and clearColor
                // are the values captured from this call.
                layerContext.AttachBuffers(ctx);
                layerContext.SetFrameBufferSize(ctx, new Size2(width, height));

                if (doClear)
                    if (renderView != null)
                        layerContext.GraphicsContext.ClearRenderTarget(renderView, clearColor);

                // The frame buffer is pushed after the clear and must stay on the stack while the
                // layers render. It is popped in the End command.
                layerContext.GraphicsContext.PushFrameBuffer(frameBuffer);
                
            });

            // The layers are enqueued between Prepare and End, so they draw into the pushed frame
            // buffer.
            renderLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);

            // End
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Render Texture Array - End", ctx =>
            {
                ctx.PopFrameBuffer();
                // Mips are built only after the frame buffer is popped, so the texture is no
                // longer bound as a target while they are generated.
                if (generateMipChain)
                    ctx.BuildMipChain(readView);
            });
            // Returns the shared spread itself, so its contents change whenever the array is
            // recreated.
            sliceViews = slicesReadViews;
            return readView;
        }

        /// <summary>
        /// Slice views are released before the views of the whole resource. frameBuffer is only
        /// dropped here, since it wraps renderView, which has already been disposed.
        /// </summary>
        private void ReleaseResources()
        {
            // first release slice read views
            Utilities.SafeDisposeAll(slicesReadViews.Buffer);
            // then release slice write views
            Utilities.SafeDisposeAll(slicesRenderViews);
            // now release whole resource's views
            Utilities.SafeDispose(ref renderView);
            Utilities.SafeDispose(ref readView);
            frameBuffer = null;
        }

        /// <summary>
        /// Releases managed resources
        /// </summary>
        public void Dispose()
        {
            // Frees the views before the layer context. Calling this twice goes through
            // SafeDispose again on fields already cleared.
            ReleaseResources();
            // Dispose layer renderer
            Utilities.SafeDispose(ref layerContext);
        }
    }
}
