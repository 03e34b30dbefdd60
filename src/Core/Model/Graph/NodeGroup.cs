using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Model.Graph
{
    /// <summary>
    /// Represents a group of nodes.
    /// </summary>
    [ComVisible(false)]
    public class NodeGroup
    {
        /// <summary>
        /// Gets the nodes.
        /// </summary>
        /// <value>
        /// The node list.
        /// </value>
        public IReadOnlyList<INode> Nodes { get { return nodes; } }

        List<INode> nodes = new List<INode>();
        /// <summary>
        /// Initializes a new instance of the <see cref="NodeGroup"/> class.
        /// </summary>
        /// <param name="initial">The initial list of nodes.</param>
        public NodeGroup(IEnumerable<INode> initial)
        {
            // Copies the sequence, so later changes to the source do not affect the group.
            // Duplicates are kept, and a null sequence throws ArgumentNullException.
            nodes.AddRange(initial);
        }

        /// <summary>
        /// Removes the node from group.
        /// </summary>
        /// <param name="node">The node.</param>
        public void RemoveNode(INode node)
        {
            // Removes only the first occurrence and does nothing if the node is absent.
            nodes.Remove(node);
        }
    }
}
