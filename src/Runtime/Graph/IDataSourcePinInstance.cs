using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// The node writes its output through RawValue.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface IDataSourcePinInstance : IDataPinInstance, IPinInstance
    {
        object RawValue { get; set; }
    }
}
