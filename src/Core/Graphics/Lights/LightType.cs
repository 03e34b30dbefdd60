/*
 * Kind of light source: directional, point or spot.
 */
namespace SeldaVik.Core.Graphics.Lights
{
    public enum LightType
    {
        Directional, Point, Spot
    }
}
