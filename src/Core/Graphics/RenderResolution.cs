using SharpDX;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Allows setting of the render resolution to various types.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class RenderResolution
    {
        /// <summary>
        /// The current render resolution mode.
        /// </summary>
        public ResolutionMode Mode;

        public void SetCustom(Size2 size)
        {
        }
    }
}
