/*
 * Gathers the views of one 2D render target: a read view, a render view wrapped in a frame buffer
 * view, an optional unordered view for compute use, and optional per-mip read and render views.
 * Instances come only from FromRenderTarget, and Dispose releases the views that were acquired.
 */
using SeldaVik.Core;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Bundles a rendertaget with a read view
    /// </summary>
    [ComVisible(false)]
    public sealed class RenderTargetWithReadView : IDisposable
    {
        private Texture2dReadView readview;
        private Texture2dRenderView renderview;
        private Texture2dUnorderedView unorderedView;
        private FrameBufferView framebuffer;
        /// <summary>
        /// Null unless FromRenderTarget was called with useMipSlice set.
        /// </summary>
        private Texture2dReadView[] mipSliceReadViews;
        private Texture2dRenderView[] mipSliceRenderViews;

        public Texture2dReadView ReadView { get { return readview; } }
        public Texture2dRenderView RenderView { get { return renderview; } }
        public Texture2dUnorderedView UnorderedView { get { return unorderedView; } }
        public FrameBufferView FrameBuffer { get { return framebuffer; } }
        public Texture2dReadView[] MipReadSliceViews { get { return mipSliceReadViews; } }

        public Texture2dRenderView[] MipRenderSliceViews { get { return mipSliceRenderViews; } }

        private RenderTargetWithReadView(Texture2dReadView readview, Texture2dRenderView renderview, Texture2dUnorderedView unorderedView)
        {
            this.readview = readview;
            this.renderview = renderview;
            this.unorderedView = unorderedView;
            this.framebuffer = new FrameBufferView(renderview);
        }

        /// <summary>
        /// The unordered view is acquired in the target's own format, and only when the target is
        /// compute visible; otherwise UnorderedView is null. The per-mip arrays are filled after
        /// construction and stay null when useMipSlice is false. The render target wrapper itself
        /// is not stored.
        /// </summary>
        public static RenderTargetWithReadView FromRenderTarget(RenderTarget2d renderTarget, bool useMipSlice = false)
        {
            Texture2dUnorderedView unorderedView = null;
            if (renderTarget.IsComputeVisible)
                unorderedView = renderTarget.AcquireUnorderedView(renderTarget.Format);

            var rt = new RenderTargetWithReadView(renderTarget.AcquireReadView(), renderTarget.AcquireRenderView(), unorderedView);

            if (useMipSlice)
            {
                rt.mipSliceReadViews = renderTarget.GetIndividualMipReadViews();
                rt.mipSliceRenderViews = renderTarget.GetIndividualMipRenderViews();
            }

            return rt;
        }
        /// <summary>
        /// The unordered view and the mip arrays may be null here, depending on how the bundle was
        /// built.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref this.readview);
            Utilities.SafeDispose(ref this.renderview);
            Utilities.SafeDispose(ref this.unorderedView);

            Utilities.SafeDisposeAll(this.mipSliceReadViews);
            Utilities.SafeDisposeAll(this.mipSliceRenderViews);
        }
    }

}
