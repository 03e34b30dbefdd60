using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class DepthStencil2dExtensionMethods
    {
        /// <summary>
        /// Aquires a default depth/stencil view of this <see cref="DepthStencil2d"/> that can 
        /// write to its depth and stencil information.
        /// </summary>
        public static Texture2dDepthView AcquireDepthView(this DepthStencil2d depthStencil)
        {
            return Texture2dDepthView.Default(depthStencil);
        }

        /// <summary>
        /// Aquires a readonly depth/stencil view of this <see cref="DepthStencil2d"/> that can 
        /// read its depth and stencil information in a shader.  
        /// Both depth and stencil readonly variables are acquired.
        /// </summary>
        public static Texture2dDepthView AcquireReadonlyDepthView(this DepthStencil2d depthStencil)
        {
            return Texture2dDepthView.Readonly(depthStencil);
        }

        /// <summary>
        /// Acquires a special depth buffer view that allows you to interpret the depth format differently from
        /// the original format of the resource.  This is useful for when the depth buffer was created as 
        /// a typeless format, which would prohibit it from being used elsewhere without it specifying the exact
        /// format of the depth data IE. <c>DXGI_FORMAT_R32_FLOAT</c>.
        /// </summary>
        public static Texture2dReadView AcquireReadView(this DepthStencil2d depthStencil, Format format)
        {
            return Texture2dReadView.WithFormat(depthStencil, depthStencil.ResourceTracker, format);
        }
    }
}
