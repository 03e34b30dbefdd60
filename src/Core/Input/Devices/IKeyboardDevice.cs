/*
 * Attaching a keyboard listener returns an IDisposable tied to that attachment.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Input.Devices
{
    [ComVisible(false)]
    public interface IKeyboardDevice
    {
        IDisposable AttachListener(IKeyboardListener listener);
    }
}
