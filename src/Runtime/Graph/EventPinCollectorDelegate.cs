using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Raised with the source pin of the event.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public delegate void EventPinCollectorDelegate(IEventPinInstance source);
}
