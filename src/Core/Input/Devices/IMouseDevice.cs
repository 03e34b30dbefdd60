/*
 * Mouse source that attaches button and move listeners apart from wheel listeners, each attachment
 * returning an IDisposable.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Input.Devices
{
    [ComVisible(false)]
    public interface IMouseDevice
    {
        IDisposable AttachListener(IMouseListener listener);
        IDisposable AttachWheelListener(IMouseWheelListener listener);
    }
}
