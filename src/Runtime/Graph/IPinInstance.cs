/*
 * A slim view of a pin's runtime instance: a renamable name, a fixed direction and connection
 * state.
 */
namespace SeldaVik.Runtime.Graph
{
    public interface IPinInstance
    {
        string Name { get; set; }
        PinDirection Direction { get; }
        bool IsConnected { get; }
    }
}
