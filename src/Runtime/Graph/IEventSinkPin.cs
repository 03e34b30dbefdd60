using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)] // not visible to COM components
    public interface IEventSinkPin : IEventPinInstance, IPinInstance
    {
    }

    /// <summary>
    /// Gives typed state on connect and disconnect.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface IEventSinkPin<T> : IEventSinkPin, IEventPinInstance, IPinInstance
    {
        event EventPinConnectionDelegate<T> OnConnect;
        event EventPinConnectionDelegate<T> OnDisconnect;
    }
}
