/*
 * How a new value takes over: immediately, by pickup, or by scaling.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Maths
{
    [ComVisible(false)]
    public enum TakeOverMode
    {
        Immediate, Pickup, Scaling
    }
}
