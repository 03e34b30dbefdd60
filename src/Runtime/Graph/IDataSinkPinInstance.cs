/*
 * A receiving data pin whose current value is read untyped and can be set by the user.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)] // not visible to COM components
    public interface IDataSinkPinInstance : IDataPinInstance, IPinInstance
    {
        object RawValue { get; }

        void SetUserValue(object rawValue);
    }
}
