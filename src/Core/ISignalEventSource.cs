/*
 * A source that exposes a single parameterless Raised event.
 */
using System;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ISignalEventSource
    {
        event EventHandler Raised;
    }
}
