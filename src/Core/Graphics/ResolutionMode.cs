using System.Runtime.InteropServices;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Specifies the resolution used for rendering.
    /// </summary>
    [ComVisible(false)]
    public enum ResolutionMode
    {
        /// <summary>
        /// Uses the current window size
        /// </summary>
        WindowSize,

        /// <summary>
        /// Uses the 720p resolution
        /// </summary>
        HalfHd1280x720,

        /// <summary>
        /// Uses the 1080p resolution.
        /// </summary>
        FullHd1920x1080,

        /// <summary>
        /// Uses the 4K resolution.
        /// </summary>
        Fourk3840x2160,

        /// <summary>
        /// Uses a custom resolution.
        /// </summary>
        Custom
    }
}
