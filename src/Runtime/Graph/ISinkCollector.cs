using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Marks a sink pin that collects any number of sources.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface ISinkCollector : IDataPinInstance
    {
    }
}
