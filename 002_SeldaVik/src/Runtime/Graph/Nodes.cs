namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Handler signature for node events that carry NodeEventArgs.
    /// </summary>
    public delegate void NodeEventHandler(object sender, NodeEventArgs e);
}
