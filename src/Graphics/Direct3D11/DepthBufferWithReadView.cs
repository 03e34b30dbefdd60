/*
 * Pairs a depth view with a shader read view over the same depth stencil, so depth written in one
 * pass can be sampled in a later one. FromDepthStencil takes the shader-readable format from the
 * depth format and acquires both views. The constructor then wraps the depth view in a frame
 * buffer view.
 */
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Wraps a depth stencil but using a separated texture, which allows for reading the depth in shaders
    /// </summary>
    [ComVisible(false)]
    public sealed class DepthBufferWithReadView : IDisposable
    {
        private Texture2dReadView readview;
        private Texture2dDepthView depthView;
        private FrameBufferView framebuffer;

        public Texture2dReadView ReadView { get { return readview; } }

        public Texture2dDepthView DepthView { get { return depthView; } }

        public FrameBufferView FrameBuffer { get { return framebuffer; } }

        public DepthBufferWithReadView(Texture2dReadView readview, Texture2dDepthView depthView)
        {
            this.readview = readview;
            this.depthView = depthView;
            this.framebuffer = new FrameBufferView(depthView);
        }
        /// <summary>
        /// The cache creates the stencil with a typeless format (see CreateDepthBuffer), so the
        /// read view needs a concrete shader format from GetShaderViewFormat.
        /// </summary>
        public static DepthBufferWithReadView FromDepthStencil(DepthStencil2d depthStencil, DepthFormat depthFormat)
        {
            var format = depthFormat.GetShaderViewFormat();

            var readview = depthStencil.AcquireReadView((Format)format);

            var depthView = depthStencil.AcquireDepthView();

            return new DepthBufferWithReadView(readview, depthView);
        }
        public void Dispose()
        {
            this.readview.Dispose();
            this.depthView.Dispose();

        }
    }

}
