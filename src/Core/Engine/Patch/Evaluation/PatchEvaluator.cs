using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Engine.Patch.Evaluation
{
    /// <summary>
    /// Evaluates a patch from a flat list built by Rebuild: every node after the nodes linked to
    /// its sink pins. With UseTask the list runs on a worker task that Evaluate waits for.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PatchEvaluator
    {
        readonly List<INode> order = new List<INode>();

        public bool UseTask { get; set; }

        public void Rebuild(IPatch patch)
        {
            order.Clear();
            var visited = new HashSet<INode>();
            foreach (var node in patch.Nodes)
                Visit(node, visited);
        }

        void Visit(INode node, HashSet<INode> visited)
        {
            if (!visited.Add(node))
                return;
            foreach (var pin in node.Pins)
                if (pin.Direction == PinDirection.Sink)
                    foreach (var connected in pin.ConnectedPins)
                        if (connected.ParentNode != null)
                            Visit(connected.ParentNode, visited);
            if (node.NodeInstance is IRootNodeInstance)
                order.Add(node);
        }

        public void Evaluate()
        {
            if (UseTask)
                Task.Run(new Action(Run)).Wait();
            else
                Run();
        }

        void Run()
        {
            foreach (var node in order)
                ((IRootNodeInstance)node.NodeInstance).Evaluate();
        }
    }
}
