/*
 * Chooses what the shadow projection is fitted to: the camera, a bounding box or depth.
 */
namespace SeldaVik.Core.Graphics.Lights
{
    public enum ShadowFitMode
    {
        Camera,

        BoundingBox,

        Depth
    }
}
