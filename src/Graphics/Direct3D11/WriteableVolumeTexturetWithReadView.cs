/*
 * Gathers the views of one volume texture: always a read view, plus a render view and its frame
 * buffer when the source is a render target, and an unordered view when compute writes are
 * possible. The two factory methods fill these differently, and Dispose releases whichever views
 * exist.
 */
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Bundles a 3D-rendertaget with a read view
    /// </summary>
    [ComVisible(false)]
    public sealed class WriteableVolumeTexturetWithReadView : IDisposable
    {
        private Texture3dReadView readview;
        private Texture3dRenderView renderview;
        private Texture3dUnorderedView unorderedView;
        private FrameBufferView framebuffer;

        public Texture3dReadView ReadView { get { return readview; } }

        public Texture3dRenderView RenderView { get { return renderview; } }

        public Texture3dUnorderedView UnorderedView { get { return unorderedView; } }

        public FrameBufferView FrameBuffer { get { return framebuffer; } }

        /// <summary>
        /// Read from the read view's parent texture description on each call, so it gives the
        /// texture's top-level width, height and depth.
        /// </summary>
        public Int3 Size
        {
            get
            {
                var desc = this.readview.ParentTexture.Description;
                return new Int3(desc.Width, desc.Height, desc.Depth);
            }
        }

        public WriteableVolumeTexturetWithReadView(Texture3dReadView readview, Texture3dRenderView renderview, Texture3dUnorderedView unorderedView)
        {
            this.readview = readview;
            this.renderview = renderview;
            this.unorderedView = unorderedView;

            // A null render view, as produced by FromWriteableTexture, leaves FrameBuffer null.
            if (this.renderview != null)
                this.framebuffer = new FrameBufferView(renderview);
        }

        /// <summary>
        /// Without compute visibility UnorderedView is null, so compute passes cannot write to the
        /// result.
        /// </summary>
        public static WriteableVolumeTexturetWithReadView FromRenderTarget(RenderTarget3d renderTarget)
        {
            Texture3dUnorderedView unorderedView = null;
            if (renderTarget.IsComputeVisible)
                unorderedView = renderTarget.AcquireUnorderedView();

            return new WriteableVolumeTexturetWithReadView(renderTarget.AcquireReadView(), renderTarget.AcquireRenderView(), unorderedView);
        }

        public static WriteableVolumeTexturetWithReadView FromWriteableTexture(WriteableTexture3d writeTexture)
        {
            return new WriteableVolumeTexturetWithReadView(writeTexture.AcquireReadView(), null, writeTexture.AcquireUnorderedView());
        }

        /// <summary>
        /// The optional views are checked for null and cleared after disposal, so a second Dispose
        /// does not release them again.
        /// </summary>
        public void Dispose()
        {
            this.readview.Dispose();

            if (this.renderview != null)
            {
                this.renderview.Dispose();
                this.renderview = null;
            }
            if (this.unorderedView != null)
            {
                this.unorderedView.Dispose();
                this.unorderedView = null;
            }
        }
    }

}
