/*
 * An event source whose state is set and read untyped; the generic form adds a typed SetState.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)] // not visible to COM components
    public interface IEventSourcePin : IEventPinInstance, IPinInstance
    {
        void SetRawState(object state);
        object RawState { get; }
    }
}
