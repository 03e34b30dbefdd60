/*
 * Renders a list of render layers into a 3D texture and returns a read view of it. Render keeps
 * the volume between calls and recreates it only when format, width, height, depth or write mode
 * change. Depending on the mode it creates either a writeable compute volume or a volume render
 * target. It lends the write and render views to a shared RenderLayerContext while the layers are
 * enqueued. The layers sit between a begin command (buffer setup, clear, optional frame-buffer
 * push) and an end command that undoes it.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class VolumeRenderer : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice = null;
        private Direct3D11GraphicsContext graphicsContext = null;

        /// <summary>
        /// Created once per renderer and handed to every layer; Render sets its volume views before
        /// RenderAll and nulls them afterwards.
        /// </summary>
        private RenderLayerContext layerContext;

        private Texture3dUnorderedView writeView;
        private Texture3dRenderView renderView;
        private Texture3dReadView readView;

        /// <summary>
        /// Wraps renderView; it is set only in the render-target branch and pushed only when
        /// attachAsRenderView is true.
        /// </summary>
        private FrameBufferView frameBuffer;

        /// <summary>
        /// Starts as Compute, so a first call with the default Both mode takes the release branch,
        /// but readView is still null then and the volume is created anyway.
        /// </summary>
        private VolumeWriteMode currentWriteMode = VolumeWriteMode.Compute;

        public VolumeRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.graphicsContext = graphicsDevice.GraphicsContext;

            this.layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsContext);
        }

        #region Render
        [Metadata("flt.library.graphics.direct3d11.renderers.volumerenderer", "RenderVolume", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public Texture3dReadView Render(
            Spread<RenderLayerItem> renderLayers,
            SharpDX.Color4 clearColor,
            bool doClear = true,
            int width = 32,
            int height = 32,
            int depth = 32,
            SharpDX.DXGI.Format format = SharpDX.DXGI.Format.R8G8B8A8_UNorm,
            VolumeWriteMode writeMode = VolumeWriteMode.Both,
            bool attachAsRenderView = false)
        {
            // For example, a 32×32×32 R8G8B8A8_UNorm volume requested again 64 wide, or with
            // writeMode switched from Both to Compute, is released and rebuilt, while identical
            // arguments reuse it.
            if ((this.readView != null &&
                (this.readView.Format != format || 
                this.readView.Size.X != width ||
                this.readView.Size.Y != height || 
                this.readView.Size.Z != depth)) || writeMode != this.currentWriteMode)
            {
                this.ReleaseResources();
            }

            this.currentWriteMode = writeMode;

            if (this.readView == null)
            {
                if (writeMode == VolumeWriteMode.Compute)
                {
                    // Only unordered and read views are acquired in this branch; no render view or
                    // frame buffer is made.
                    using (WriteableTexture3d rt3d = this.graphicsDevice.ResourceFactory.CreateWriteableVolume(new SharpDX.Size2(width, height), depth, format))
                    {
                        // The views are taken before the using block disposes rt3d, and they are
                        // what the renderer keeps.
                        this.writeView = rt3d.AcquireUnorderedView();
                        this.readView = rt3d.AcquireReadView();
                    }
                }
                else
                {
                    // The last argument asks for unordered access on every mode, but only Both
                    // acquires the unordered view.
                    using (RenderTarget3d rt3d = this.graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(new SharpDX.Size2(width, height), depth, format, true))
                    {
                        if (writeMode == VolumeWriteMode.Both)
                            this.writeView = rt3d.AcquireUnorderedView();

                        this.renderView = rt3d.AcquireRenderView();
                        this.readView = rt3d.AcquireReadView();

                        // Built around the render view so the begin command can push it as the
                        // frame buffer.
                        this.frameBuffer = new FrameBufferView(this.renderView);
                    }

                }
            }

            // Layers enqueued by RenderAll below find the volume through these two properties.
            this.layerContext.VolumeWriteView = this.writeView;
            this.layerContext.VolumeRenderView = this.renderView;

            this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Render volume: Begin", ctx =>
            {
                this.layerContext.AttachBuffers(ctx);
                // Only width and height form the frame-buffer size; depth is not passed.
                this.layerContext.SetFrameBufferSize(ctx, new SharpDX.Size2(width, height));

                // Clearing uses the render view, so it is skipped whenever renderView is null,
                // whatever doClear says.
                if (doClear)
                {
                    if (this.renderView != null)
                        ctx.ClearRenderTarget(this.renderView, clearColor);
                }

                if (attachAsRenderView && this.renderView != null)
                {
                    ctx.PushFrameBuffer(this.frameBuffer);
                }
            });

            renderLayers.RenderAll(this.graphicsDevice.CommandEncoder, this.layerContext);

            // Mirrors the begin command: the frame buffer is popped under the same test it was
            // pushed under, and otherwise the compute write view at slot 0 is detached.
            this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Render volume: End", ctx =>
            {
                if (attachAsRenderView && this.renderView != null)
                {
                    ctx.PopFrameBuffer();
                }
                else
                {
                    ctx.ResourceBindings.DetachWriteViewCompute(0);
                }
            });

            // Cleared once the layers are enqueued, so the shared context holds no volume views
            // between calls.
            this.layerContext.VolumeRenderView = null;
            this.layerContext.VolumeWriteView = null;

            // The same view object comes back on every call until a size, format or mode change
            // rebuilds it.
            return this.readView;
        }

        /// <summary>
        /// Disposes the three views only; frameBuffer is left as it is.
        /// </summary>
        private void ReleaseResources()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.writeView);
            SeldaVik.Core.Utilities.SafeDispose(ref this.renderView);
            SeldaVik.Core.Utilities.SafeDispose(ref this.readView);
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Frees the views and the layer context; the frame buffer is only dropped, not disposed.
        /// </summary>
        public void Dispose()
        {
            this.ReleaseResources();
            Core.Utilities.SafeDispose(ref this.layerContext);

            this.frameBuffer = null;
        }

        #endregion
    }
}
