/*
 * Point light optimization choice: none, a clip rectangle, or tiled.
 */
namespace SeldaVik.Core.Graphics
{
    public enum PointLightOptimization
    {
        None, ClipRectangle, Tiled
    }
}
