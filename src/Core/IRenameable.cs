/*
 * A named item that raises an event when its name changes.
 */
using System;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IRenameable : INamed
    {
        event EventHandler Renamed;
    }
}
