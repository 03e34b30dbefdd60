/*
 * Immutable record of a link between two nodes, identified by pin names instead of live pins. Both
 * nodes are required; pin names may be null. AbstractPatch.RemoveNode drops any record whose Node1
 * or Node2 is the removed node, compared by reference.
 */
using System;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Model.Graph
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class InvalidLink
    {
        private readonly INode node1;
        public INode Node1 { get { return node1; } }

        private readonly INode node2;
        public INode Node2 { get { return node2; } }

        private readonly string pinName1;
        public string PinName1 { get { return pinName1; } }

        private readonly string pinName2;
        public string PinName2 { get { return pinName2; } }

        public InvalidLink(INode node1, INode node2, string pinName1, string pinName2)
        {
            // Only the nodes are checked; null pin names are accepted as given.
            if (node1 == null)
                throw new ArgumentNullException("node1");

            if (node2 == null)
                throw new ArgumentNullException("node2");

            this.node1 = node1;
            this.node2 = node2;
            this.pinName1 = pinName1;
            this.pinName2 = pinName2;
        }
    }
}
