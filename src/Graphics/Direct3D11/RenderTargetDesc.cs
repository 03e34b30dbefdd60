using SharpDX;
using SharpDX.DXGI;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Pool key for render targets; two descriptions match only when all five fields are equal.
    /// </summary>
    [ComVisible(false)]
    public struct RenderTargetDesc : IEquatable<RenderTargetDesc>
    {
        /// <summary>
        /// Size of the buffer
        /// </summary>
        public Size2 Size;

        /// <summary>
        /// Texel format of the buffer
        /// </summary>
        public Format Format;

        /// <summary>
        /// Indicates if a mip chain should be generated
        /// </summary>
        public bool MipChain;

        /// <summary>
        /// Indicates if the buffer should be visible within compute shaders
        /// </summary>
        public bool IsComputeVisible;

        /// <summary>
        /// Indicates if access to the buffer as shader resource-views containing specfic mip-slice is requested
        /// </summary>
        public bool MipChainSliceAccess;

        /// <summary>
        /// GetHashCode is not overridden, so this type must only be compared through Equals, as
        /// ResourcePool does.
        /// </summary>
        public bool Equals(RenderTargetDesc other)
        {
            return this.Size == other.Size &&
                this.Format == other.Format &&
                this.MipChain == other.MipChain &&
                this.IsComputeVisible == other.IsComputeVisible &&
                this.MipChainSliceAccess == other.MipChainSliceAccess;
        }
    }
}
