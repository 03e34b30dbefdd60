/*
 * Selects the microfacet normal distribution function: GGX, Blinn-Phong or Beckmann.
 */
namespace SeldaVik.Core.Graphics.Lights
{
    public enum NormalDistribution
    {
        GGX,
        BlinnPhong,
        Beckmann
    }
}
