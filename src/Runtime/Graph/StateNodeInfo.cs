/*
 * Pairs a node's id and its parent node's id, both fixed at construction, with an X and Y position
 * that can be changed.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)]
    public class StateNodeInfo
    {
        public readonly Guid Id;
        public readonly Guid ParentNodeId;
        public int X { get; set; }
        public int Y { get; set; }

        public StateNodeInfo(Guid id, Guid parentId)
        {
            Id = id;
            ParentNodeId = parentId;
        }
    }
}
