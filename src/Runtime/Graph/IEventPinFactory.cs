/*
 * Makes named event pins: typed sources and sinks for a state type, or an untyped collector.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)] // not visible to COM components
    public interface IEventPinFactory
    {
        IEventSourcePin<T> CreateEventSource<T>(string name);

        IEventSinkPin<T> CreateEventSink<T>(string name);

        IEventCollectorPin CreateEventCollector(string name);
    }
}
