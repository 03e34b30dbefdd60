/*
 * An event pin whose connect and disconnect events carry the source event pin.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)] // not visible to COM components
    public interface IEventCollectorPin : IEventPinInstance, IPinInstance
    {
        event EventPinCollectorDelegate OnConnect;
        event EventPinCollectorDelegate OnDisconnect;
    }
}
