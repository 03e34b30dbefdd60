/*
 * Whether a glow pass keeps the default behaviour, is forced, or is ignored.
 */
namespace SeldaVik.Core.Graphics
{
    public enum GlowPassMode
    {
        Default,
        Force,
        Ignore,
    }
}
