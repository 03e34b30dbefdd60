/*
 * Whether a subdivision surface is built from quads or from triangles.
 */
using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.Graphics
{
    public enum SubDivisionSurfaceTopology
    {
        Quad,

        Triangle
    }
}
