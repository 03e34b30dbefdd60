/*
 * Tessellation style: flat, Phong, or based on plane normals.
 */
using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.Graphics
{
    public enum TesselationMode
    {
        Flat,

        Phong,

        PlaneNormal
    }
}
