/*
 * Renders layers into an offscreen frame buffer, either one pass per call that builds on earlier
 * calls or a fixed number of passes in a single call. Each pass k renders with opacity 1/(k+1),
 * giving 1, 0.5, 0.333 and so on, the weights of a running mean. The buffer is cleared only on the
 * first progressive pass, so the sum builds up across calls. A frame counter holds the progress,
 * and it returns to 0 when the buffer is rebuilt or a reset is requested. Setup and teardown are
 * queued as render commands around the layer rendering, and they share captured state.
 */
using SeldaVik.Core;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{

	using SeldaVik.Core;
	using SeldaVik.Core.Attributes;
	using SeldaVik.Core.Collections;
	using SeldaVik.Core.Graphics;
	using SeldaVik.Core.Input;
	using SeldaVik.Runtime.Attributes;
	using SeldaVik.Graphics.Direct3D11;
	using SeldaVik.Graphics.Direct3D11.LayerRenderer;
	using SharpDX;
	using SharpDX.DXGI;
	using System.Runtime.InteropServices;
	using SeldaVik.Runtime;
	using Utilities = SeldaVik.Core.Utilities;

    [ComVisible(false)]
    [ServiceImporter]
    public class TextureRendererProgressive : IDisposable
    {
        SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice;
        RenderLayerContext layerContext;
        ForwardFrameBuffer frameBuffer;

        SeldaVik.Core.Input.IFlareControlState controlState;
        [EventSink]
        public SeldaVik.Core.Input.IFlareControlState Control
        {
            // Once set, the attached control's size overrides the width and height inputs on every
            // render.
            set { controlState = value; }
        }

        /// <summary>
        /// Used when no camera is given; its aspect ratio is set on each render.
        /// </summary>
        private Camera defaultCamera = new Camera();

        public TextureRendererProgressive(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }

            this.graphicsDevice = graphicsDevice;
            this.layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsDevice.GraphicsContext);
        }

        /// <summary>
        /// Number of progressive passes accumulated into the current buffer, and the pass to render
        /// next.
        /// </summary>
        int frameIndex;
        bool doAll;

        private void Render(SeldaVik.Core.Collections.Spread<RenderLayerItem> renderLayers, [SeldaVik.Core.Attributes.Default(true)]bool clear, SharpDX.Color4 clearColor, bool enableDepth, bool allowDepthRead, int width, int height, bool autoAspect, Format format, MsaaSampleCount sampleCount, Camera camera, int iterationCount, bool flush)
        {
            // The size is chosen in order of priority: camera custom size over control size over
            // the inputs.
            width = controlState != null ? (int)controlState.AttachedControl.Size.Width : width;
            height = controlState != null ? (int)controlState.AttachedControl.Size.Height : height;

            if (camera != null && camera.Properties.UseCustomRenderSize)
            {
                width = camera.Properties.CustomRenderSize.Width;
                height = camera.Properties.CustomRenderSize.Height;
            }

            if (frameBuffer != null)
            {
                // A change of format, size or sample count forces a new buffer, and so a restart
                // of the accumulation.
                if (frameBuffer.Format != format || frameBuffer.Size.Width != width
                                                 || frameBuffer.Size.Height != height
                                                 || frameBuffer.SampleCount != sampleCount
                                                 || frameBuffer.Format != format)
                {
                    Utilities.SafeDispose(ref frameBuffer);
                }
            }

            if (frameBuffer == null)
            {
                frameBuffer = new ForwardFrameBuffer(graphicsDevice, new Size2(width, height), sampleCount, allowDepthRead, format);
                // A fresh buffer has no history, so the count restarts and the next pass clears.
                frameIndex = 0;
            }

            // restoreAspect and aspect are captured by both queued delegates; the prepare step
            // sets them and the end step reads them, so the two have to run in the order they were
            // queued.
            bool restoreAspect = false;
            float aspect = 1;
            // A copy is taken because the delegate runs later, after frameIndex has already been
            // incremented below.
            int passIndex = frameIndex;

            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Prepare texture Renderer", (Direct3D11GraphicsContext ctx) =>
            {
                layerContext.AttachBuffers(ctx);
                layerContext.SetFrameBufferSize(ctx, new Size2(width, height));
                layerContext.RenderView = frameBuffer.RenderView;

                if (camera != null)
                {
                    // The camera's own ratio is stored before it is overwritten, so the end step
                    // can put it back.
                    if (autoAspect && camera.AutoAspectRatio)
                    {
                        aspect = camera.AspectRatio;
                        camera.AspectRatio = (float)width / height;
                        restoreAspect = true;
                    }
                    layerContext.PushCamera(ctx, camera);
                }
                else
                {
                    // At 1280x720 this gives 1280 / 720 ≈ 1.778.
                    if (autoAspect) { defaultCamera.AspectRatio = (float)width / height; }
                    else { defaultCamera.AspectRatio = 1; }
                    layerContext.PushCamera(ctx, defaultCamera);
                }

                // In doAll mode every call starts fresh when clear is on. In progressive mode only
                // pass 0 clears, and later passes keep the earlier results.
                if (doAll)
                {
                    if (clear) { frameBuffer.BeginPass(ctx, clearColor, 1.0f); }
                    else { frameBuffer.BeginPass(ctx, null, 1.0f); }
                }
                else
                {
                    if (clear && passIndex == 0) { frameBuffer.BeginPass(ctx, clearColor, 1.0f); }
                    else { frameBuffer.BeginPass(ctx, null, 1.0f); }
                }
                
            });
            
            graphicsDevice.CommandEncoder.PushGroupNameOnly("Render Texture - Layers");
            if (doAll)
            {
                // All passes run in this call, with weights 1/(n+1) from 1 down to
                // 1/iterationCount; frameIndex is not advanced in this mode.
                for (int n = 0; n < iterationCount; n++)
                {
                    float div = n;
                    div += 1;
                    layerContext.PushOpacity(graphicsDevice.GraphicsContext, 1.0f / div, OpacityOperationMode.Replace);
                    layerContext.FrameIndex = n;
                    renderLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);
                    layerContext.PopOpacity(graphicsDevice.GraphicsContext);
                    // An optional flush submits the queued commands after each pass.
                    if (flush) { graphicsDevice.GraphicsContext.FlushCommandList(); }
                }
            }
            else
            {
                // One pass per call; with frameIndex 3 the opacity is 1/4.
                float div = frameIndex;
                div += 1;

                layerContext.PushOpacity(graphicsDevice.GraphicsContext, 1.0f / div, OpacityOperationMode.Replace);
                layerContext.FrameIndex = frameIndex;
                renderLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);
                layerContext.PopOpacity(graphicsDevice.GraphicsContext);
                // frameIndex only grows here and returns to 0 through the reset input or when the buffer is rebuilt.
                frameIndex++;
            }

            graphicsDevice.CommandEncoder.PopGroup();
            
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("End Pass", (Direct3D11GraphicsContext ctx) =>
            {
                // Ends the pass begun in the prepare step before the camera is popped.
                frameBuffer.EndPass(ctx);
               

                // The camera pushed in the prepare step, given or default, is popped here.
                layerContext.PopCamera(ctx);
                if (camera != null)
                {
                    // The camera's aspect ratio is written back to the value stored before it was
                    // set.
                    if (restoreAspect) { camera.AspectRatio = aspect; }
                }
            });
           
        }


        [SeldaVik.Runtime.Attributes.Metadata("flt.library.graphics.direct3d11.renderers.textureRendererProgressive", "RenderTextureProgressive", "Direct3D11", SubCategory = "RenderLayers", Author = "samplemaker", Help = "")]
        [SeldaVik.Runtime.Attributes.Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderToTexture(
            SeldaVik.Core.Collections.Spread<RenderLayerItem> renderLayers,
            [SeldaVik.Core.Attributes.Default(true)]
            bool clear,
            [Default(new float[] { 0, 0, 0, 1 })]
            Color4 clearColor,
            [SeldaVik.Core.Attributes.Default(true)]
            bool enableDepth,
            [Default(1280)]
            int width,
            [Default(720)]
            int height,
            [Default(true)]
            bool autoAspect,
            [Default(Format.R8G8B8A8_UNorm)]
            Format format,
            [Default(MsaaSampleCount.One)]
            MsaaSampleCount sampleCount,
            Camera camera,
            int iterationCount = 1,
            bool doAll = false,
            bool reset = false,
            bool flush =false
            )
        {
            // Resetting before Render makes this call's pass index 0, which clears the buffer when
            // clear is on.
            if (reset)
            {
                frameIndex = 0;
            }
            this.doAll = doAll;
            // Depth reading is always off here.
            Render(renderLayers, clear, clearColor, enableDepth, false, width, height, autoAspect, format, sampleCount, camera, iterationCount, flush);

            // This is the buffer after the commands are queued, so it may have been rebuilt during
            // this call.
            return frameBuffer.ReadView;
        }


        public void Dispose()
        {
            Utilities.SafeDispose(ref this.frameBuffer);
            Utilities.SafeDispose(ref this.layerContext);
        }
    }
}
