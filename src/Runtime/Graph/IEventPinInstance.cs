/*
 * An event pin with an inner state type that can check, make and break connections with another
 * event pin.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)] // not visible to COM components
    public interface IEventPinInstance : IPinInstance
    {
        Type InnerType { get; }

        bool CanConnect(IEventPinInstance otherpin, bool replace);
        void Connect(IEventPinInstance otherpin);
        void Disconnect(IEventPinInstance otherpin);
    }
}
