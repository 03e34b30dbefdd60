/*
 * Numeric codes choosing how spline data is arranged: one of two fixed-grid packings, or an offset
 * table.
 */
namespace SeldaVik.Core.Graphics.Geometry.Splines
{
    public enum SplineDataLayout
    {
        FixedGridControlPointPacked = 0x00,

        FixedGridSplinePacked = 0x01,

        OffsetTable = 0x02
    }
}
