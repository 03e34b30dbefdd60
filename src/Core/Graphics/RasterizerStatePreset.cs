using System.Runtime.InteropServices;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Specifies the type of rasterizer state that configures the
    /// rasterizer stage.
    /// </summary>
    [ComVisible(false)]
    public enum RasterizerStatePreset
    {
        /// <summary>
        /// The default setting is <see cref="BackCull"/>.
        /// </summary>
        BackCull,

        /// <summary>
        /// Front faces are culled and back faces are kept.
        /// </summary>
        FrontCull,

        /// <summary>
        /// Both front and back faces are kept.
        /// </summary>
        NoCull,

        /// <summary>
        /// Wireframe rasterization is enabled.
        /// </summary>
        WireFrame,

        /// <summary>
        /// Alpha blending is enabled.
        /// </summary>
        LineAlphaBlend,

        /// <summary>
        /// Nothing in this enum states what this preset sets; check its use before relying on it.
        /// </summary>
        LineQuadrilateral,

        /// <summary>
        /// Both front and back faces are kept. Scissor clipping is applied.
        /// </summary>
        NoCullScissorClip,

        /// <summary>
        /// Depth clipping is disabled.
        /// </summary>
        NoDepthClip
    }
}
