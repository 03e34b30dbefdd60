using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// A typed state setter.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface IEventSourcePin<T> : IEventSourcePin, IEventPinInstance, IPinInstance
    {
        void SetState(T state);
    }
}
