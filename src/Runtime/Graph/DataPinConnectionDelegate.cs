using SeldaVik.Runtime.Graph;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Raised with the pin on the other end of the connection.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public delegate void DataPinConnectionDelegate(IDataPinInstance other);
}
