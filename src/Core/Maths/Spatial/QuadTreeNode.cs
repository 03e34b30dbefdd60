/*
 * Quadtree counterpart of the octree node for 2D points: leaves hold up to maxElements distinct
 * points, and the point that overflows a leaf triggers a split into four quarters from the
 * RectangleF Split extension, after which points are routed to the first child rectangle that
 * contains them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Core.Maths.Spatial
{
    [ComVisible(false)]
    public class QuadTreeNode
    {
        private readonly RectangleF bounds;
        private readonly int        maxElements;

        private QuadTreeNode[] children;
        private List<Vector2> elements;

        public RectangleF Bounds => this.bounds;

        public QuadTreeNode[] Children => this.children;

        public IReadOnlyList<Vector2> Elements => this.elements;

        public QuadTreeNode(RectangleF bounds, int maxElements)
        {
            this.bounds = bounds;
            this.maxElements = maxElements;

            this.elements = new List<Vector2>(maxElements);
        }

        public bool AddPoint(Vector2 point)
        {
            // Unlike the octree node, every call first rejects points outside this node's
            // rectangle, the root included.
            if (!this.bounds.Contains(point))
                return false;

            // At this point we're know if we add it to ourselves
            if (this.IsLeaf())
            {
                // We are a leaf
                for (int i = 0; i < elements.Count; i ++)
                {
                    // Refusing exact duplicates keeps repeated points from landing together in one
                    // quarter and splitting it over and over.
                    if (point == this.elements[i])
                        return false;
                }

                // We will exceed the max elements count by splitting
                // Add the element and split
                if (this.elements.Count == this.maxElements)
                {
                    // Added before Split so all maxElements + 1 points are redistributed; a
                    // quarter receiving more than maxElements of them splits again during that
                    // pass.
                    this.elements.Add(point);
                    this.Split();
                    return true;
                }

                // Just add it
                this.elements.Add(point);
                return true;
            }

            // Try to add it to our children
            for (int i = 0; i < this.children.Length; i ++)
            {
                var bounds = this.children[i].bounds;
                if (bounds.Contains(point))
                {
                    // The child's result is ignored, so a duplicate found below still yields true
                    // here.
                    this.children[i].AddPoint(point);
                    return true;
                }
            }

            // Reached only when no child rectangle reports containing a point this node's
            // rectangle contains.
            return false;
        }

        private void Split()
        {
            this.children = new QuadTreeNode[4];
            var bounds = this.bounds.Split();

            for (int i = 0; i < 4; i ++)
                this.children[i] = new QuadTreeNode(bounds[i], this.maxElements);

            for (int elementI = 0; elementI < this.elements.Count; elementI ++)
            {
                for (int childI = 0; childI < 4; childI ++)
                {
                    var bounds2 = this.children[childI].bounds;
                    if (bounds2.Contains(this.elements[elementI]))
                    {
                        this.children[childI].AddPoint(this.elements[elementI]);
                        break;
                    }
                }
            }

            // Clearing leaves inner nodes with an empty, non-null Elements list.
            this.elements.Clear();
        }
    }
}
