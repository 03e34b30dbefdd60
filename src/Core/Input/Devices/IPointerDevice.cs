/*
 * Pointer source that attaches listeners and lists touches as pairs of an int key and a pointer
 * state.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace SeldaVik.Core.Input.Devices
{
    [ComVisible(false)]
    public interface IPointerDevice
    {
        IDisposable AttachListener(IPointerListener listener);

        IReadOnlyList<Tuple<int, PointerStateEventArgs>> AllTouches { get; }
    }
}
