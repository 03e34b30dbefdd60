/*
 * Bundles the output-merger and rasterizer state for one render pass: up to eight render-target
 * views, an optional depth-stencil view, a viewport and a scissor rectangle. The constructors and
 * static factories either size the viewport and scissor from the first bound view or take them
 * directly. Attach then pushes all of this onto a device context in one call. SetSize resizes
 * viewport and scissor together in place, while Clone and the With methods return copies and leave
 * the source instance unchanged.
 */
using System;
using System.Linq;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Mathematics;
using SharpDX.Windows;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class FrameBufferView
    {
        const int MaxRenderTargets = 8;

        ViewportF viewport;
        Rectangle scissorRectangle;
        DepthStencilView depthView;
        /// <summary>
        /// The array always has eight slots, and unused slots stay null. Attach passes the whole
        /// array, nulls included.
        /// </summary>
        RenderTargetView[] renderViews = new RenderTargetView[MaxRenderTargets];

        /// <summary>
        /// This constructor leaves the depth view null and all eight render slots empty. The
        /// factories and Clone use it and fill the fields afterwards.
        /// </summary>
        FrameBufferView() { }
        /// <summary>
        /// Returns the live array, so writing a slot changes what the next Attach binds.
        /// </summary>
        public RenderTargetView[] RenderTargets => renderViews;
        public DepthStencilView DepthView { get => depthView; set => depthView = value; }
        public ViewportF Viewport { get => viewport; set => viewport = value; }

        public FrameBufferView(Texture2dDepthView depthView)
        {
            renderViews = new RenderTargetView[MaxRenderTargets];
            this.depthView = depthView;
            viewport = new ViewportF(0, 0, depthView.Size.Width, depthView.Size.Height);
            scissorRectangle = new Rectangle(0, 0, depthView.Size.Width, depthView.Size.Height);
        }
        /// <summary>
        /// Builds a fresh instance on every read, with no views bound and a 1x1 viewport and
        /// scissor. Attaching it unbinds the previous outputs.
        /// </summary>
        public static FrameBufferView Null
        {
            get
            {
                var res = new FrameBufferView();
                res.viewport = new ViewportF(0, 0, 1, 1);
                res.scissorRectangle = new Rectangle(0, 0, 1, 1);
                return res;
            }
        }

        public static FrameBufferView ViewportOnly(ref ViewportF viewport)
        {
            var res = new FrameBufferView();
            res.viewport = viewport;
            // The scissor is the viewport bounds cast to integers.
            res.scissorRectangle = (Rectangle)viewport.Bounds;
            return res;
        }
        public static FrameBufferView FromRenderViews(params Texture2dRenderView[] renderViews)
        {
            // The size comes from the first view only, and an empty array throws
            // IndexOutOfRangeException here.
            Size2 size = renderViews[0].Size;
            var res = new FrameBufferView() { depthView = null, viewport = new ViewportF(0, 0, size.Width, size.Height), scissorRectangle = new Rectangle(0, 0, size.Width, size.Height) };
            // Views past the eighth are dropped: passing ten views fills slots 0 to 7.
            int numViews = Math.Min(renderViews.Length, FrameBufferView.MaxRenderTargets);
            for (int i = 0; i < numViews; ++i)
                res.renderViews[i] = renderViews[i];
            return res;
        }
        public static FrameBufferView FromDepthAndRenderViews(Texture2dDepthView depthView, params Texture2dRenderView[] renderViews)
        {
            Size2 size = depthView.Size;
            var res = new FrameBufferView() { depthView = depthView, viewport = new ViewportF(0, 0, size.Width, size.Height), scissorRectangle = new Rectangle(0, 0, size.Width, size.Height) };
            int numViews = Math.Min(renderViews.Length, FrameBufferView.MaxRenderTargets);
            for (int i = 0; i < numViews; ++i)
                res.renderViews[i] = renderViews[i];
            return res;
        }
        public FrameBufferView(Texture2dRenderView renderView)
        {
            renderViews = new RenderTargetView[MaxRenderTargets];
            renderViews[0] = renderView;
            viewport = new ViewportF(0, 0, renderView.Size.Width, renderView.Size.Height);
            scissorRectangle = new Rectangle(0, 0, renderView.Size.Width, renderView.Size.Height);
        }
        public FrameBufferView(Texture3dRenderView renderView)
        {
            renderViews = new RenderTargetView[MaxRenderTargets];
            renderViews[0] = renderView;
            // Only the X and Y extents are used, so the volume's Z depth does not affect the
            // viewport or scissor.
            viewport = new ViewportF(0, 0, renderView.Size.X, renderView.Size.Y);
            scissorRectangle = new Rectangle(0, 0, renderView.Size.X, renderView.Size.Y);
        }
        public FrameBufferView(Texture2dRenderView renderView, ViewportF viewport)
        {
            renderViews = new RenderTargetView[MaxRenderTargets];
            renderViews[0] = renderView;
            this.viewport = viewport;
            // The scissor starts at the viewport offset, so it covers the same region as the
            // viewport.
            scissorRectangle = new Rectangle((int)viewport.X, (int)viewport.Y, (int)viewport.Width, (int)viewport.Height);
        }
        public FrameBufferView(Texture2dRenderView renderView, Texture2dDepthView depthView)
        {
            renderViews = new RenderTargetView[MaxRenderTargets];
            this.depthView = depthView;
            renderViews[0] = renderView;
            viewport = new ViewportF(0, 0, renderView.Size.Width, renderView.Size.Height);
            scissorRectangle = new Rectangle(0, 0, renderView.Size.Width, renderView.Size.Height);
        }
        /// <summary>
        /// The depth view and render slots stay unset, so Attach binds no outputs and only sets the
        /// viewport and scissor.
        /// </summary>
        public FrameBufferView(Size2 size)
        {
            viewport = new ViewportF(0, 0, size.Width, size.Height, 0.0f, 1.0f);
            scissorRectangle = new Rectangle((int)viewport.X, (int)viewport.Y, (int)viewport.Width, (int)viewport.Height);
        }
        public FrameBufferView(ViewportF viewport)
        {
            this.viewport = viewport;
            // Float coordinates are truncated toward zero: a viewport at X 10.7 with width 99.9
            // gives a scissor at X 10 with width 99.
            scissorRectangle = new Rectangle((int)viewport.X, (int)viewport.Y, (int)viewport.Width, (int)viewport.Height);
        }
        public void Attach(DeviceContext deviceContext)
        {
            // Render targets are set first, then the viewport and scissor, and each call replaces
            // whatever the context held.
            deviceContext.OutputMerger.SetRenderTargets(depthView, renderViews);
            deviceContext.Rasterizer.SetViewport(viewport);
            deviceContext.Rasterizer.SetScissorRectangles(scissorRectangle);
        }

        public void SetSize(Size2 renderSize)
        {
            SetSize(renderSize.Width, renderSize.Height);
        }
        /// <summary>
        /// Only the sizes change and the X and Y offsets are kept. For example, a viewport at
        /// (10,20) sized 100x50 becomes (10,20) sized 200x100 after SetSize(200,100), and the
        /// scissor follows.
        /// </summary>
        public void SetSize(int width, int height)
        {
            viewport.Width = width;
            viewport.Height = height;
            scissorRectangle.Width = width;
            scissorRectangle.Height = height;
        }

        public FrameBufferView Clone()
        {
            var res = new FrameBufferView();
            res.depthView = depthView;
            // The slot array is copied, so the clone's slots can be changed independently, but the
            // view objects themselves are shared references.
            res.renderViews = renderViews.ToArray();
            res.scissorRectangle = scissorRectangle;
            res.viewport = viewport;
            return res;
        }
        public FrameBufferView WithCustomViewport(ViewportF viewport)
        {
            var res = Clone();
            // Only the viewport is replaced, and the scissor rectangle is carried over from the
            // source unchanged.
            res.viewport = viewport;
            return res;
        }
        public FrameBufferView WithDepthBuffer(Texture2dDepthView depthView)
        {
            var res = Clone();
            res.depthView = depthView;
            return res;
        }
    }
}
