/*
 * Selects one of seven geometric shadowing (masking) terms used in microfacet specular shading.
 */
namespace SeldaVik.Core.Graphics.Lights
{
    public enum GeometricShadowing
    {
        Implicit,
        Neumann,
        CookTorrance,
        Kelemen,
        SmithBeckmann,
        SmithGGX,
        SmithSchlickGGX
    }
}
