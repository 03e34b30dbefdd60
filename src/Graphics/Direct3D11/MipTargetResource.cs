/*
 * Holds a shader read view and a render view onto one RGBA8 texture with a full mip chain, created
 * in the constructor and disposed together.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Runtime.InteropServices;


namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// A resource for a full-mip target
    /// </summary>
    [ComVisible(false)]
    public class MipTargetResource : IDisposable
    {
        private Texture2dReadView readView;
        private Texture2dRenderView renderView;

        /// <summary>
        /// Size of rendertarget.
        /// </summary>
        public Size2 Size
        {
            get
            {
                return renderView.Size;
            }
        }

        /// <summary>
        /// Render view.
        /// </summary>
        public Texture2dRenderView RenderView
        {
            get
            {
                return renderView;
            }
        }

        /// <summary>
        /// Read view.
        /// </summary>
        public Texture2dReadView ShaderView
        {
            get
            {
                return readView;
            }
        }
    
        #region ctor

        public MipTargetResource(Direct3D11GraphicsDevice graphicsDevice, Size2 size)
        {
            // The texture is created typeless so the read view and the render view can each pick
            // R8G8B8A8_UNorm. The RenderTarget2d wrapper is disposed at the end of the using
            // block, while the two acquired views are kept.
            using (var target = RenderTarget2d.WithFullMip(graphicsDevice, size, Format.R8G8B8A8_Typeless, true))
            {
                readView = target.AcquireReadView(Format.R8G8B8A8_UNorm);
                renderView = target.AcquireRenderView(Format.R8G8B8A8_UNorm);
            }
        }
        #endregion

        public void Dispose()
        {
            // Both views are disposed here; they are the only references this object keeps to the
            // texture.
            readView.Dispose();
            renderView.Dispose();
        }
    }
}
