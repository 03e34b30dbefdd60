/*
 * Delegate for handlers that take the Node an event concerns.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Model.Graph
{
    [ComVisible(false)]
    public delegate void NodeEventDelegate(Node node);
}
