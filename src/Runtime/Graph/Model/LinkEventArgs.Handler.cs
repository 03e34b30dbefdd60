/*
 * Declares the handler signature for events that carry a LinkEventArgs.
 */
namespace SeldaVik.Runtime.Graph.Model
{
    public delegate void LinkEvenHandler(object sender, LinkEventArgs e);
}
