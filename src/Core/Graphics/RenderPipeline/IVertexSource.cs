using System.Runtime.CompilerServices;

namespace SeldaVik.Core.Graphics.RenderPipeline
{
    /// <summary>
    /// Represents a vertex source that checks pixel material options.
    /// </summary>
    public interface IVertexSource
    {
        /// <summary>
        /// Fills result with the features it supplies; the return value tells whether the
        /// requirements were met.
        /// </summary>
        bool CheckPixelMaterialOptions(ref PixelMaterialOptions pixelMaterialOptions, out VertexSourceResult result);
    }
}
