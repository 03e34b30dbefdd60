using System.Runtime.CompilerServices;

namespace SeldaVik.Core.Graphics.RenderPipeline
{
    /// <summary>
    /// Represents a shader which material options depend upon.
    /// </summary>
    public interface IPixelMaterial
    {
        /// <summary>
        /// Gets the pixel material options.
        /// </summary>
        PixelMaterialOptions GetMaterialOptions(RenderPhaseType renderPhase);
    }
}
