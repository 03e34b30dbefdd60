/*
 * Renders a list of render layers into an off-screen forward frame buffer and returns its colour
 * read view, and for some entry points its depth read view as well. Each public method fixes a
 * format, sample count and depth-read flag and calls the private Render, which picks the final
 * size, reuses or rebuilds the cached frameBuffer, and enqueues a prepare command, the layers' own
 * commands and an end command on the device's command encoder. The prepare and end delegates share
 * captured locals, so an aspect ratio changed on the caller's camera in prepare is written back in
 * end. The frame buffer and layer context persist across calls until Dispose.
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
    public class TextureRenderer : IDisposable
    {
        /// <summary>
        /// Its command encoder receives all commands this class queues, and the layer context is
        /// built on its graphics context.
        /// </summary>
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Passed to each RenderAll call; the prepare command sets its render view and frame buffer
        /// size and pushes a camera on it, and the end command pops that camera.
        /// </summary>
        private RenderLayerContext layerContext;

        /// <summary>
        /// Once a control state is set, its attached control's size replaces the width and height
        /// arguments of every render call.
        /// </summary>
        [EventSink]
        public IFlareControlState Control { set { controlState = value; } }
        private IFlareControlState controlState;

        /// <summary>
        /// Cached between calls and rebuilt only when format, size or sample count change; its
        /// ReadView and DepthReadView are what the public methods return.
        /// </summary>
        private ForwardFrameBuffer frameBuffer;

        /// <summary>
        /// Used only when no camera is passed; its aspect ratio is overwritten on each such call,
        /// so nothing carries over between calls.
        /// </summary>
        private readonly Camera defaultCamera = new Camera();

        /// <summary>
        /// Creates a new instance of a TextureRenderer
        /// </summary>
        public TextureRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            // Fails at construction rather than when the first command is queued.
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
            layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsDevice.GraphicsContext);
        }

        /// <summary>
        /// Shared body of all public entry points: resolves the size, makes frameBuffer match it,
        /// then enqueues prepare, layer and end commands in that order; it draws nothing itself.
        /// </summary>
        private void Render(Spread<RenderLayerItem> renderLayers, [Default(true)]bool clear, Color4 clearColor,
            bool enableDepth, bool allowDepthRead, int width, int height, bool autoAspect, Format format, MsaaSampleCount sampleCount, Camera camera)
        {
            // The float control size is truncated by the int cast, e.g. a width of 800.7 becomes
            // 800, replacing a passed 1280.
            width = controlState == null ? width : (int)controlState.AttachedControl.Size.Width;
            height = controlState == null ? height : (int)controlState.AttachedControl.Size.Height;

            // Runs after the control check, so a camera's custom render size wins over both the
            // arguments and the control size.
            if (camera != null)
                if (camera.Properties.UseCustomRenderSize)
                {
                    width = camera.Properties.CustomRenderSize.Width;
                    height = camera.Properties.CustomRenderSize.Height;
                }

            if (frameBuffer != null)
            {
                // Any mismatch, e.g. a 1280x720 buffer requested at 1920x1080, disposes the cached
                // buffer through its field reference so the block below creates a new one.
                if (frameBuffer.Format != format ||
                    frameBuffer.Size.Width != width ||
                    frameBuffer.Size.Height != height ||
                    frameBuffer.SampleCount != sampleCount ||
                    frameBuffer.Format != format)
                    Utilities.SafeDispose(ref frameBuffer);
            }

            if (frameBuffer == null)
            {
                // allowDepthRead is only applied here, when a buffer is created.
                frameBuffer = new ForwardFrameBuffer(graphicsDevice, new Size2(width, height), sampleCount, allowDepthRead, format);
            }

            // Both locals are captured by the prepare and the end delegate, so end sees what
            // prepare wrote; with restoreAspect starting false, end leaves the camera alone unless
            // prepare changed it.
            var restoreAspect = false;
            var aspect = 1.0f;
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Prepare texture Renderer", ctx =>
            {
                layerContext.AttachBuffers(ctx);
                layerContext.SetFrameBufferSize(ctx, new Size2(width, height));
                // frameBuffer is read when the command runs, not when it is enqueued.
                layerContext.RenderView = frameBuffer.RenderView;

                if (camera != null)
                {
                    // The caller's camera is changed only if autoAspect is requested and the
                    // camera itself allows automatic aspect.
                    if (autoAspect && camera.AutoAspectRatio)
                    {
                        // Stores the ratio the camera had before, so the End command writes it
                        // back.
                        aspect = camera.AspectRatio;
                        // Casting to float avoids integer division: 1920x1080 gives about 1.778,
                        // where integer math would give 1; a height of 0 yields infinity rather
                        // than an exception.
                        camera.AspectRatio = ((float)width) / height;
                        restoreAspect = true;
                    }

                    // A camera is pushed in both branches, which lets the end command pop
                    // unconditionally.
                    layerContext.PushCamera(ctx, camera);
                }
                else
                {
                    // Example: 1280x720 with autoAspect gives about 1.778; without autoAspect the
                    // ratio is exactly 1.0.
                    defaultCamera.AspectRatio = autoAspect ? ((float)width) / height : 1.0f;
                    layerContext.PushCamera(ctx, defaultCamera);
                }

                if (clear)
                {
                    frameBuffer.BeginPass(ctx, clearColor, 1.0f);
                }
                else
                {
                    // Without clearing, BeginPass gets null in place of a colour; the depth value
                    // 1.0f is passed either way.
                    frameBuffer.BeginPass(ctx, null, 1.0f);
                }
            });

            // Labels only the commands RenderAll enqueues, apart from prepare and end; PopGroup
            // must follow to keep the push and pop paired.
            graphicsDevice.CommandEncoder.PushGroupNameOnly("Render Texture - Layers");
            renderLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);
            graphicsDevice.CommandEncoder.PopGroup();

            // Enqueued after the layers, so it follows their commands: end the pass, pop the
            // camera, then restore the aspect.
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("End Pass", ctx =>
            {
                frameBuffer.EndPass(ctx);
                
                // The camera pushed in the prepare step, given or default, is popped here.
                layerContext.PopCamera(ctx);
                if (camera != null)
                {
                    if(restoreAspect)
                    {
                        // Puts back the ratio saved in prepare, so the caller's camera leaves with
                        // the aspect it came in with.
                        camera.AspectRatio = aspect;
                    }
                }
            });
        }

        /// <summary>
        /// Renders a list of layers to a texture
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.renderers.textureRenderer", "RenderTexture", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderToTexture(Spread<RenderLayerItem> renderLayers, [Default(true)]bool clear, 
            [Default(new float[] { 0.0f, 0.0f, 0.0f, 1.0f })]Color4 clearColor, 
            [Default(true)]bool enableDepth,
            [Default(1280)]int width, [Default(720)]int height, [Default(true)]bool autoAspect,
            [Default(Format.R8G8B8A8_UNorm)]Format format,  [Default(MsaaSampleCount.One)]MsaaSampleCount sampleCount, Camera camera)
        {
            
            // Passes false for depth read; this only matters when frameBuffer is created during
            // this call.
            Render(renderLayers, clear, clearColor, enableDepth, false,width, height, autoAspect, format, sampleCount, camera);
            // frameBuffer is non-null here because Render assigns it before returning; its
            // contents come from the queued commands.
            return frameBuffer.ReadView;
        }

        /// <summary>
        /// Renders a list of layers to a texture and returns a SRV of its depth buffer
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.renderers.textureRendererWithDepth", "RenderTextureDepth", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderToTextureWithDepthRead(Spread<RenderLayerItem> renderLayers, [Default(true)]bool clear,
            [Default(new float[] { 0.0f, 0.0f, 0.0f, 1.0f })]Color4 clearColor,
            [Default(true)]bool enableDepth, 
            [Default(1280)]int width, [Default(720)]int height, [Default(true)]bool autoAspect,
            [Default(Format.R8G8B8A8_UNorm)]Format format, [Default(MsaaSampleCount.One)]MsaaSampleCount sampleCount, Camera camera, out Texture2dReadView depthBufferView)
        {
            // Requests a depth-readable buffer so DepthReadView can be returned alongside the
            // colour view.
            Render(renderLayers, clear, clearColor, enableDepth, true, width, height, autoAspect, format, sampleCount, camera);
            depthBufferView = frameBuffer.DepthReadView;
            return frameBuffer.ReadView;
        }

        /// <summary>
        /// Renders a list of layers to a texture (with R32G32B32A32_Float) used for look up tables
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.renderers.lookupRenderer", "RenderLookupTexture", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderToTextureLookup(Spread<RenderLayerItem> renderLayers, [Default(new float[] { 0.0f, 0.0f, 0.0f, 1.0f })]Color4 clearColor, [Default(true)]bool enableDepth,
            [Default(1280)]int width, [Default(720)]int height, [Default(true)]bool autoAspect, Camera camera)
        {

            // Forces no clear, 32-bit float RGBA and one sample, leaving size, aspect and camera
            // to the caller.
            Render(renderLayers, false, clearColor, enableDepth, false, width, height, autoAspect, Format.R32G32B32A32_Float, MsaaSampleCount.One, camera);
            return frameBuffer.ReadView;
        }

        /// <summary>
        /// Renders a list of layers to a texture (with R32G32B32A32_Float) used for look up tables and returns a SRV of its depth buffer
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.renderers.lookupRendererWithDepth", "RenderLookupTextureDepth", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderToTextureLookupWithDepthRead(Spread<RenderLayerItem> renderLayers, [Default(new float[] { 0.0f, 0.0f, 0.0f, 1.0f })]Color4 clearColor,
            [Default(true)]bool enableDepth, [Default(1280)]int width, [Default(720)]int height, [Default(true)]bool autoAspect, Camera camera, 
            out Texture2dReadView depthBufferView)
        {
            // Same fixed settings as the lookup renderer, with depth read enabled for the extra
            // output.
            Render(renderLayers, false, clearColor, enableDepth, true, width, height, autoAspect, Format.R32G32B32A32_Float, MsaaSampleCount.One, camera);
            depthBufferView = frameBuffer.DepthReadView;
            return frameBuffer.ReadView;
        }

        /// <summary>
        /// Renders a list of layers to a R32_UInt texture and returns a SRV of its depth buffer
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.renderers.idRenderer", "RenderId", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderId(Spread<RenderLayerItem> renderLayers, [Default(new float[] { 0.0f, 0.0f, 0.0f, 1.0f })]Color4 clearColor,
            [Default(true)]bool enableDepth, [Default(1280)]int width, [Default(720)]int height, [Default(true)]bool autoAspect, Camera camera, 
            out Texture2dReadView depthBufferView)
        {
            // Single-channel unsigned integer target, one sample, no clear, depth read enabled.
            Render(renderLayers, false, clearColor, enableDepth, true, width, height, autoAspect, Format.R32_UInt, MsaaSampleCount.One, camera);
            depthBufferView = frameBuffer.DepthReadView;
            return frameBuffer.ReadView;
        }

        /// <summary>
        /// Releases managed resources
        /// </summary>
        public void Dispose()
        {
            // Dispose render view and resource views
            Utilities.SafeDispose(ref frameBuffer);
            // Dispose layer renderer
            Utilities.SafeDispose(ref layerContext);
        }
    }
}
