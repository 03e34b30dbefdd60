/*
 * Computes light view and projection matrices for a directional light's shadow map, fitted either
 * around a bounding box or around an existing view-projection. Both methods hand the light's
 * Direction to ShadowMapUtilities, which fills the two out matrices, and no state is kept between
 * calls.
 */
namespace SeldaVik.Library.Graphics.Lights
{
    using System.Runtime.InteropServices;
    using SeldaVik.Core.Attributes;
    using SeldaVik.Core.Graphics.Lights;
    using SeldaVik.Core.Maths;
    using SeldaVik.Core.Maths.Spatial;
    using SeldaVik.Runtime.Attributes;
    using SharpDX;

    /// <summary>
    /// Describes functions for managing shadows.
    /// </summary>
    [FunctionLibrary("ShadowMaps")]
    [ComVisible(false)]
    public static class ShadowMaps
    {
        [Metadata("flt.library.graphics.lights.directionalmap.boundingbox", "FitBoundingBox", "DirectionalLight", SubCategory = "ShadowMap", Author = "author")]
        [Operator(false)]
        [Slicewise(false)]
        public static void DirectionalLightBoundingBox(
            DirectionalLight directionalLight,
            BoundingBox boundingBox,
            [Default(3f)] float inflate,
            out Matrix lightView,
            out Matrix lightProjection)
        {
            // The box is reduced to its centre and its largest side length, so only one extent
            // reaches the fit. For a box from (0,0,0) to (4,2,1), the call receives centre
            // (2,1,0.5) and size 4.
            ShadowMapUtilities.FromBoundingBox(
                directionalLight.Direction,
                boundingBox.Center(),
                boundingBox.Size().MaxComponent(),
                inflate,
                out lightView,
                out lightProjection);
        }

        [Metadata("flt.library.graphics.lights.directionalmap.viewprojection", "FitViewProjection", "DirectionalLight", SubCategory = "ShadowMap", Author = "author")]
        [Operator(false)]
        [Slicewise(false)]
        public static void DirectionalLightViewProjection(
            DirectionalLight directionalLight,
            Matrix viewProjection,
            [Default(3f)] float inflate,
            out Matrix lightView,
            out Matrix lightProjection)
        {
            // The view-projection, for example a viewing camera's, is passed whole together with
            // inflate (default 3).
            ShadowMapUtilities.FromViewProjection(
                directionalLight.Direction,
                viewProjection,
                inflate,
                out lightView,
                out lightProjection);
        }
    }
}
