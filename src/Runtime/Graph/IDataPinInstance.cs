/*
 * A data pin with a value type that can check, make and break connections with another data pin;
 * CanConnect also takes a replace flag.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)] // not visible to COM components
    public interface IDataPinInstance : IPinInstance
    {
        Type DataType { get; }

        bool CanConnect(IDataPinInstance otherpin, bool replace);
        void Connect(IDataPinInstance otherpin);
        void Disconnect(IDataPinInstance otherpin);
    }
}
