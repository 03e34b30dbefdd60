/*
 * Interpolation between control points, either linear or Bezier.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Maths.Surfaces
{
    [ComVisible(false)]
    public enum ControlPointInterpolationMode
    {
        Linear,

        Bezier
    }
}
