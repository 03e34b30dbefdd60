/*
 * An event sink that accepts several state types: types are registered, then a state of a given
 * type can be tested for and fetched, and connect events report the source.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)] // not visible to COM components
    public interface IEventMultiSinkPin : IEventPinInstance, IPinInstance
    {
        bool HasAllowedTypes { get; }

        void RegisterType<T>();

        bool HasState<T>();
        T GetState<T>();

        event EventPinCollectorDelegate StateConnected;
        event EventPinCollectorDelegate StateDisconnected;
    }
}
