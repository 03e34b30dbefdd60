/*
 * Names one of the three axis-aligned planes: XY, XZ or YZ.
 */
namespace SeldaVik.Core.Graphics
{
    public enum PlaneAxis
    {
        XY, XZ, YZ
    }
}
