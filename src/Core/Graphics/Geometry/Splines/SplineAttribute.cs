/*
 * Identifies a spline data channel by an explicit numeric code from 0 to 4.
 */
namespace SeldaVik.Core.Graphics.Geometry.Splines
{
    public enum SplineAttribute
    {
        Position = 0x00,

        Color = 0x01,

        Radius = 0x02,

        ClipFrom = 0x03,

        ClipTo = 0x04
    }
}
