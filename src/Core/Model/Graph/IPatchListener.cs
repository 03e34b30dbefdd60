/*
 * Receives node and link additions and removals in a patch as INode or ILink, each with the object
 * that issued the command.
 */
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Model.Graph
{
    [ComVisible(false)]
    public interface IPatchListener
    {
        void NodeAdded(object commandSource, INode node);
        void NodeRemoved(object commandSource, INode node);
        void LinkAdded(object commandSource, ILink link);
        void LinkRemoved(object commandSource, ILink link);
    }
}
