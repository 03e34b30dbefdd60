using System;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Handler signature for node events that carry NodeEventArgs.
    /// </summary>
    public delegate void NodeEventHandler(object sender, NodeEventArgs e);

    /// <summary>
    /// Carries the node an event is about.
    /// </summary>
    public class NodeEventArgs : EventArgs
    {
        public INode Node { get; private set; }

        public NodeEventArgs(INode node)
        {
            Node = node;
        }
    }
}
