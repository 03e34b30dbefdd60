/*
 * Distance units, numbered from millimeters (0) up to kilometers (3).
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Maths
{
    [ComVisible(false)]
    public enum DistanceUnit
    {
        Millimeters = 0,

        Centimeters,

        Meters,

        Kilometers
    }
}
