/*
 * Enumerates pin direction and pin kind, and declares the signature of handlers for pin events.
 */
namespace SeldaVik.Runtime.Graph
{
    public enum PinDirection
    {
        Sink,
        Source
    }

    public enum PinType
    {
        Data,
        Event
    }

    public delegate void PinEventHandler(object sender, PinEventArgs e);
}
