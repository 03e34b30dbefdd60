/*
 * Two-valued choice of whether a piece of geometry data stays constant or is animated.
 */
namespace SeldaVik.Core.Graphics.Geometry
{
    public enum AnimatedDataFrequency
    {
        Constant, Animated
    }
}
