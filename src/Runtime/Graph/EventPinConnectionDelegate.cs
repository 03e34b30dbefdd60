using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Receives the state carried by the connection.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public delegate void EventPinConnectionDelegate<T>(T state);
}
