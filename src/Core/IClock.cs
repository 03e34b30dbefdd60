/*
 * A time source that reports its current time as a TimeSpan.
 */
using System;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IClock
    {
        TimeSpan CurrentTime { get; }
    }
}
