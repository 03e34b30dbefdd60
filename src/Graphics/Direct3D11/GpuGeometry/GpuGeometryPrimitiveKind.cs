/*
 * Two primitive kinds: Triangle is 0, and Quad is 1.
 */
namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public enum GpuGeometryPrimitiveKind
    {
        Triangle = 0,
        Quad = 1
    }
}
