/*
 * Renders a list of render layers into a single-sample forward frame buffer whose write view is
 * handed to the layers, and returns the buffer's read view. RenderToTexture calls the private
 * Render, which takes the size from the attached control when one is set, rebuilds the cached
 * frameBuffer when format or size change, and enqueues a prepare command, the layers' commands and
 * an end command. Prepare sets the render and write views and pushes a camera; end detaches
 * compute write slot 0, pops the camera and restores any aspect ratio prepare changed.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Input;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime;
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
    /// Renderer that renders a list of render layers into a texture
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class TextureRendererCompute : IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private RenderLayerContext layerContext;

        [EventSink]
        public IFlareControlState Control { set { controlState = value; } }
        /// <summary>
        /// Set through Control; when present, its attached control's size overrides width and
        /// height on every call.
        /// </summary>
        private IFlareControlState controlState;

        private readonly Camera defaultCamera = new Camera();

        /// <summary>
        /// Always created with one sample, so only format and size decide whether it is rebuilt.
        /// </summary>
        private ForwardFrameBuffer frameBuffer;

        /// <summary>
        /// Creates a new instance of a TextureRendererCompute
        /// </summary>
        public TextureRendererCompute(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
            layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsDevice.GraphicsContext);
        }

        private void Render(Spread<RenderLayerItem> renderLayers, [Default(true)]bool clear, Color4 clearColor,
            bool enableDepth, bool allowDepthRead, int width, int height, bool autoAspect, Format format, Camera camera)
        {
            // Unlike the sibling renderer, no camera custom size is applied, so the control size
            // or the arguments are final.
            width = controlState == null ? width : (int)controlState.AttachedControl.Size.Width;
            height = controlState == null ? height : (int)controlState.AttachedControl.Size.Height;

            if (frameBuffer != null)
            {
                // A change of format or size disposes the buffer through its field reference so
                // the block below recreates it.
                if (frameBuffer.Format != format ||
                    frameBuffer.Size.Width != width ||
                    frameBuffer.Size.Height != height ||
                    frameBuffer.Format != format)
                    Utilities.SafeDispose(ref frameBuffer);
            }

            if (frameBuffer == null)
            {
                frameBuffer = new ForwardFrameBuffer(graphicsDevice, new Size2(width, height), MsaaSampleCount.One, allowDepthRead, format);
            }

            // Captured by both delegates, so the end command reads the aspect saved in prepare.
            var restoreAspect = false;
            var aspect = 1.0f;
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Prepare texture Renderer", ctx =>
            {
                layerContext.AttachBuffers(ctx);
                layerContext.SetFrameBufferSize(ctx, new Size2(width, height));
                layerContext.RenderView = frameBuffer.RenderView;
                layerContext.TextureWriteView = frameBuffer.WriteView;

                if (camera != null)
                {
                    if (autoAspect && camera.AutoAspectRatio)
                    {
                        aspect = camera.AspectRatio;
                        // Float division, e.g. 1920x1080 gives about 1.778 instead of the integer
                        // result 1.
                        camera.AspectRatio = ((float)width) / height;
                        restoreAspect = true;
                    }

                    layerContext.PushCamera(ctx, camera);
                }
                else
                {
                    defaultCamera.AspectRatio = autoAspect ? ((float)width) / height : 1.0f;
                    layerContext.PushCamera(ctx, defaultCamera);
                }
                
                layerContext.TextureWriteView = frameBuffer.WriteView;
            });

            graphicsDevice.CommandEncoder.PushGroupNameOnly("Render Texture - Layers");
            renderLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);
            graphicsDevice.CommandEncoder.PopGroup();

            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("End Pass", ctx =>
            {
                // Unbinds compute write slot 0 before the camera is popped.
                ctx.ResourceBindings.DetachWriteViewCompute(0);

                // The camera pushed in the prepare step, given or default, is popped here.
                layerContext.PopCamera(ctx);
                if (camera != null)
                {
                    if (restoreAspect)
                    {
                        // Restores the caller's camera to its previous aspect ratio.
                        camera.AspectRatio = aspect;
                    }
                }
            });
        }

        /// <summary>
        /// Renders a list of layers to a texture and returns a shader resource view
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.renderers.textureRendererCmp", "RenderTextureCompute", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderToTexture(Spread<RenderLayerItem> renderLayers, [Default(true)]bool clear,
            [Default(new float[] { 0.0f, 0.0f, 0.0f, 1.0f })]Color4 clearColor, [Default(true)]bool enableDepth,
            [Default(1280)]int width, [Default(720)]int height, [Default(true)]bool autoAspect,
            [Default(Format.R8G8B8A8_UNorm)]Format format, Camera camera)
        {
            // Depth read is off; the returned view is valid immediately, its contents filled when
            // the queued commands run.
            Render(renderLayers, clear, clearColor, enableDepth, false, width, height, autoAspect, format, camera);
            return frameBuffer.ReadView;
        }
        /// <summary>
        /// Releases managed resources
        /// </summary>
        public void Dispose()
        {
            // Dispose layer renderer
            Utilities.SafeDispose(ref layerContext);

            // Dispose render view and resource views
            Utilities.SafeDispose(ref frameBuffer);
        }
    }
}
