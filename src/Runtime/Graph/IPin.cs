/*
 * Defines a connection point on a graph node: its name, ordering, metadata, position, direction,
 * data or event kind, owning node and linked pins. AllowConnect lets a caller check a link,
 * including whether an existing one may be replaced, before Connect; Disconnect removes a link.
 * OrderChanged notifies listeners about the settable Order.
 */
using System;
using System.Collections.Generic;
using SharpDX;

namespace SeldaVik.Runtime.Graph
{
    public interface IPin
    {
        string Name { get; }
        int Order { get; set; }
        PropertyMetadata Metadata { get; }
        Vector2 Position { get; }
        PinDirection Direction { get; }
        PinType PinType { get; }
        INode ParentNode { get; }
        IReadOnlyList<IPin> ConnectedPins { get; }
        bool IsConnected { get; }
        IPinInstance RawInstance { get; }
        bool IsVisible { get; set; }

        bool AllowConnect(IPin other, bool replace);
        void Connect(IPin otherpin);
        void Disconnect(IPin otherpin);

        event EventHandler OrderChanged;
    }
}
