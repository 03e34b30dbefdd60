using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class DepthStencilCubeExtensionMethods
    {
        /// <summary>
        /// Aquires a default depth/stencil view of this <see cref="DepthStencilCube"/> that can 
        /// write to its depth and stencil information.
        /// </summary>
        public static Texture2dDepthView AcquireDepthView(this DepthStencilCube depthStencil, int sliceIndex)
        {
            return Texture2dDepthView.Default(depthStencil, sliceIndex);
        }

        /// <summary>
        /// The array must hold at least six entries, one per cube face; a shorter array throws
        /// IndexOutOfRangeException. Each entry is a separate view that the caller must dispose.
        /// </summary>
        public static void AquireSliceRenderViews(this DepthStencilCube renderTarget, Texture2dDepthView[] renderViews)
        {
            for (int i = 0; i < 6; ++i)
            {
                renderViews[i] = renderTarget.AcquireDepthView(i);
            }
        }
    }
}
