using System.Runtime.InteropServices;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Specifies the kind of blend configuration used to create the blend state object.
    /// </summary>
    [ComVisible(false)]
    public enum RenderStatePreset
    {
        /// <summary>
        /// Default settings for 3D rendering.
        /// </summary>
        Default3d,

        /// <summary>
        /// Transparent settings for 3D rendering.
        /// </summary>
        Transparent3d,

        /// <summary>
        /// Default settings for 2D rendering.
        /// </summary>
        Default2d,

        /// <summary>
        /// Solid settings meaning the alpha blend is disabled.
        /// </summary>
        Solid2d,

        /// <summary>
        /// The values here carry no explicit numbers, so reordering changes every stored or cast
        /// value after the change.
        /// </summary>
        AddAll,

        Default3dReadonly,

        /// <summary>
        /// Appended at the end; add new presets after it to keep the existing ordinal values.
        /// </summary>
        Default3dNoCull
    }
}
