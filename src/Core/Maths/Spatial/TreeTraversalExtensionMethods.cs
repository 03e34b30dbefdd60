/*
 * Tree walking helpers: a node is a leaf exactly when its Children array is null, and the Traverse
 * methods recurse depth-first through children in index order.
 */
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Maths.Spatial
{
    [ComVisible(false)]
    public static class TreeTraversalExtensionMethods
    {
        public static bool IsLeaf(this QuadTreeNode quadTreeNode)
            => quadTreeNode.Children == null;

        public static bool IsLeaf(this OctTreeNode octTreeNode)
            => octTreeNode.Children == null;

        /// <summary>
        /// cullFunction is asked at every node, leaves included; returning false skips that node
        /// and its whole subtree, and elementAction runs on each point of every leaf that is kept.
        /// </summary>
        public static void Traverse(this QuadTreeNode quadTreeNode, Func<RectangleF, bool> cullFunction, Action<Vector2> elementAction)
        {
            if (!cullFunction(quadTreeNode.Bounds))
                return;

            if (quadTreeNode.IsLeaf())
            {
                for (int i = 0; i < quadTreeNode.Elements.Count; i ++)
                    elementAction(quadTreeNode.Elements[i]);

                return;
            }

            for (int i = 0; i < quadTreeNode.Children.Length; i ++)
                quadTreeNode.Children[i].Traverse(cullFunction, elementAction);
        }

        /// <summary>
        /// Calls elementAction once per leaf node, with no culling; inner nodes are never passed to
        /// it.
        /// </summary>
        public static void Traverse(this QuadTreeNode quadTreeNode, Action<QuadTreeNode> elementAction)
        {
            if (quadTreeNode.IsLeaf())
            {
                elementAction(quadTreeNode);
                return;
            }

            for (int i = 0; i < quadTreeNode.Children.Length; i ++)
                quadTreeNode.Children[i].Traverse(elementAction);
        }

        /// <summary>
        /// Octree version of the culled traversal, testing each node's BoundingBox.
        /// </summary>
        public static void Traverse(this OctTreeNode octTreeNode, Func<BoundingBox, bool> cullFunction, Action<Vector3> elementAction)
        {
            if (!cullFunction(octTreeNode.Bounds))
                return;

            if (octTreeNode.IsLeaf())
            {
                for (int i = 0; i < octTreeNode.Elements.Count; i++)
                    elementAction(octTreeNode.Elements[i]);

                return;
            }

            for (int i = 0; i < octTreeNode.Children.Length; i++)
                octTreeNode.Children[i].Traverse(cullFunction, elementAction);
        }
    }
}
