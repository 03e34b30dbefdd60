/*
 * Whether an attribute value is stored once per point or once per spline.
 */
namespace SeldaVik.Core.Graphics.Geometry.Splines
{
    public enum SplineAttributeFrequency
    {
        PerPoint = 0x00,

        PerSpline = 0x01
    }
}
