using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class Rendertarget2dExtensionMethods
    {
        /// <summary>
        /// Creates a resource view of this <see cref="RenderTarget2d"/> that can be used as a shader resource.
        /// </summary>
        public static Texture2dReadView AcquireReadView(this RenderTarget2d renderTarget)
        {
            return new Texture2dReadView(renderTarget, renderTarget.ResourceTracker);
        }

        /// <summary>
        /// The format must be compatible with the target's own format, typically a concrete format
        /// when the target is typeless.
        /// </summary>
        public static Texture2dReadView AcquireReadView(this RenderTarget2d renderTarget, Format format)
        {
            return Texture2dReadView.WithFormat(renderTarget, renderTarget.ResourceTracker, format);
        }

        /// <summary>
        /// Creates a resource view of this <see cref="RenderTarget2d"/> that can be used as a render target.
        /// </summary>
        public static Texture2dRenderView AcquireRenderView(this RenderTarget2d renderTarget)
        {
            return new Texture2dRenderView(renderTarget, renderTarget.ResourceTracker);
        }

        /// <summary>
        /// Creates a render view of this <see cref="RenderTarget2d"/> that interprets it with the given format.
        /// </summary>
        public static Texture2dRenderView AcquireRenderView(this RenderTarget2d renderTarget, Format format)
        {
            return Texture2dRenderView.WithFormat(renderTarget, renderTarget.ResourceTracker, format);
        }

        /// <summary>
        /// Creates a read/write resource access view of this <see cref="RenderTarget2d"/> that can be used in a compute shader.
        /// </summary>
        public static Texture2dUnorderedView AcquireUnorderedView(this RenderTarget2d renderTarget, Format format)
        {
            return Texture2dUnorderedView.WithFormat(renderTarget, renderTarget.ResourceTracker, format);
        }

        /// <summary>
        /// Creates a read/write resource access view in the render target's own format.
        /// </summary>
        public static Texture2dUnorderedView AcquireUnorderedView(this RenderTarget2d renderTarget)
        {
            return new Texture2dUnorderedView(renderTarget, renderTarget.ResourceTracker);
        }

        /// <summary>
        /// Gets an array of render views to this <see cref="RenderTarget2d"/> where each view is for a single array slice of the
        /// render target.  
        /// </summary>
        public static Texture2dRenderView[] GetIndividualSliceRenderViews(this RenderTarget2d renderTarget)
        {
            var result = new Texture2dRenderView[renderTarget.SliceCount];
            for (int i = 0; i < result.Length; ++i)
            {
                result[i] = Texture2dRenderView.ArraySlice(renderTarget, renderTarget.ResourceTracker, i);
            }
            return result;
        }

        /// <summary>
        /// Gets an array of render views to this <see cref="RenderTarget2d"/> where each view is for a single mip level of the
        /// render target.  
        /// </summary>
        public static Texture2dRenderView[] GetIndividualMipRenderViews(this RenderTarget2d renderTarget)
        {
            var result = new Texture2dRenderView[renderTarget.MipLevelCount];
            for (int i = 0; i < result.Length; ++i)
            {
                result[i] = Texture2dRenderView.MipSlice(renderTarget, renderTarget.ResourceTracker, i);
            }
            return result;
        }

        /// <summary>
        /// Gets an array of <c>Texture2dReadView</c> to this <see cref="RenderTarget2d"/> where each view is for a single mip level of the
        /// render target.  
        /// </summary>
        public static Texture2dReadView[] GetIndividualMipReadViews(this RenderTarget2d renderTarget)
        {
            var result = new Texture2dReadView[renderTarget.MipLevelCount];
            for (int i = 0; i < result.Length; ++i)
            {
                result[i] = Texture2dReadView.MipSlice(renderTarget, renderTarget.ResourceTracker, i);
            }
            return result;
        }

        /// <summary>
        /// Gets an array of read views to this <see cref="RenderTarget2d"/> where each view is for a single array slice of the
        /// render target.  
        /// </summary>
        public static Texture2dReadView[] GetIndividualSliceReadViews(this RenderTarget2d renderTarget)
        {
            var result = new Texture2dReadView[renderTarget.SliceCount];
            for (int i = 0; i < result.Length; ++i)
            {
                result[i] = Texture2dReadView.ArraySlice(renderTarget, renderTarget.ResourceTracker, i);
            }
            return result;
        }
    }
}
