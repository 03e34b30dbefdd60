/*
 * Face attribute kinds with explicit values from 0 to 2.
 */
namespace SeldaVik.Core.Graphics
{
    public enum FaceAttributeKind
    {
        Color = 0,
        Weight = 1,
        PolygonCenter = 2,
    }
}
