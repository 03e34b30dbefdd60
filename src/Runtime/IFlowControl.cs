using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// syncObject is the object to lock on while flow control is in use.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface IFlowControl
    {
        object syncObject { get; }
        bool IsFlowControlEnabled { get; }
    }
}
