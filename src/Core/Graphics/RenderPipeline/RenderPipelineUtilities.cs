/*
 * Decides feature by feature whether a vertex source and a pixel material can be combined. Each
 * feature's two requirements go through TryMatchRequirement, which reports either a clash or
 * whether the feature ends up enabled. TryMatchPipeline applies this to seven features in a fixed
 * order and fills a VertexSourceResult with the enabled flags.
 */
namespace SeldaVik.Core.Graphics.RenderPipeline
{
    public static class RenderPipelineUtilities
    {
        /// <summary>
        /// Returns false only for a Required and Disabled clash. The enabled flag is true only
        /// when neither side is Disabled. For example, Optional with Optional gives enabled.
        /// </summary>
        private static bool TryMatchRequirement(FeatureRequirement r1, FeatureRequirement r2, out bool enabled)
        {
            // Cleared first so every early return reports the feature as off, as an out parameter
            // must be assigned on all paths.
            enabled = false;
            if (r1 == FeatureRequirement.Required && r2 == FeatureRequirement.Disabled)
            {
                return false;
            }
            else if (r1 == FeatureRequirement.Disabled && r2 == FeatureRequirement.Required)
            {
                return false;
            }
            else if (r1 == FeatureRequirement.Disabled && r2 == FeatureRequirement.Disabled)
            {
                // A Disabled on either side disables the feature while still counting as a match.
                return true;
            }
            else if (r1 == FeatureRequirement.Optional && r2 == FeatureRequirement.Disabled)
            {
                return true;
            }
            else if (r1 == FeatureRequirement.Disabled && r2 == FeatureRequirement.Optional)
            {
                return true;
            }

            // All others are compatible
            enabled = true;
            return true;
        }

        public static bool TryMatchPipeline(ref VertexSourceOptions vertexOptions, ref PixelMaterialOptions pixelOptions, out VertexSourceResult result)
        {
            // All flags start false because the method may return before reaching later features,
            // and out fields must be assigned.
            result.TangentSpace = false;
            result.TextureCoordinates = false;
            result.VertexColor = false;
            result.WorldPosition = false;
            result.NormalVector = false;
            result.ObjectId = false;
            result.MaterialId = false;

            // The first clash stops the match. For example, a vertex Required normal vector
            // against a pixel Disabled one returns false after WorldPosition has been set, leaving
            // tangent space and the rest false.
            if (!TryMatchRequirement(vertexOptions.WorldPosition, pixelOptions.WorldPosition, out result.WorldPosition))
            {
                return false;
            }

            if (!TryMatchRequirement(vertexOptions.NormalVector, pixelOptions.NormalVector, out result.NormalVector))
            {
                return false;
            }

            if (!TryMatchRequirement(vertexOptions.TangentSpace, pixelOptions.TangentSpace, out result.TangentSpace))
            {
                return false;
            }

            if (!TryMatchRequirement(vertexOptions.TextureCoordinates, pixelOptions.TextureCoordinates, out result.TextureCoordinates))
            {
                return false;
            }

            if (!TryMatchRequirement(vertexOptions.VertexColor, pixelOptions.VertexColor, out result.VertexColor))
            {
                return false;
            }

            if (!TryMatchRequirement(vertexOptions.ObjectId, pixelOptions.ObjectId, out result.ObjectId))
            {
                return false;
            }

            if (!TryMatchRequirement(vertexOptions.MaterialId, pixelOptions.MaterialId, out result.MaterialId))
            {
                return false;
            }

            // Reached only when all seven features matched; Required with Optional, in either
            // order, counts as enabled.
            return true;
        }

    }
}
