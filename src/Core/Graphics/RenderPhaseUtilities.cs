using System;
using System.Linq;

namespace SeldaVik.Core.Graphics
{
    // Class extending the RenderPhaseType enum to add convenience methods that are missing from the flags.
    public static class RenderPhaseTypeExtensions
    {
        // Wether the render phase type represents a depth only pass
        public static bool IsDepthOnly(this RenderPhaseType phase)
        {
            // Only the depth prepass and shadow map phases count as depth only; every other phase,
            // including any added later, reports false.
            return phase == RenderPhaseType.DepthPrepass || phase == RenderPhaseType.ShadowMap;
        }
    }

    /// <summary>
    /// Holds the content type id under which font assets are registered.
    /// </summary>
    public sealed class FontAssetTypeId
    {
        public const string ContentType_Str = "4A181C28-CC38-4397-88F6-A26F1AE938BF";
        /// <summary>
        /// Parsed once from the string constant so that both forms always name the same id.
        /// </summary>
        public static readonly Guid ContentTypeId = new Guid(ContentType_Str);
    }
}
