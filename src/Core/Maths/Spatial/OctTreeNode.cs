/*
 * Stores distinct 3D points in an octree whose leaves hold at most maxElements points; the point
 * that overflows a leaf splits its box into eight octants via the BoundingBox Split extension, and
 * later points are routed to the first child box that contains them. IsLeaf from the traversal
 * extensions tests Children for null.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Core.Maths.Spatial
{
    [ComVisible(false)]
    public class OctTreeNode
    {
        private readonly BoundingBox bounds;
        private readonly int maxElements;

        private OctTreeNode[] children;
        private List<Vector3> elements;

        public BoundingBox Bounds => this.bounds;

        public IReadOnlyList<Vector3> Elements => this.elements;

        public OctTreeNode[] Children => this.children;

        public OctTreeNode(BoundingBox bounds, int maxElements)
        {
            this.bounds = bounds;
            this.maxElements = maxElements;

            this.elements = new List<Vector3>(maxElements);
        }

        /// <summary>
        /// A leaf does not test its own bounds, so the root accepts points outside them; false
        /// means a duplicate in the leaf or no containing child.
        /// </summary>
        public bool AddPoint(Vector3 point)
        {
            if (this.IsLeaf())
            {
                for (int i = 0; i < elements.Count; i++)
                {
                    if (point == this.elements[i])
                        return false;
                }

                // The point is added before Split so all maxElements + 1 points are redistributed;
                // a child receiving more than maxElements of them splits again.
                if (this.elements.Count == this.maxElements)
                {
                    this.elements.Add(point);
                    this.Split();
                    return true;
                }

                this.elements.Add(point);
                return true;
            }

            for (int i = 0; i < this.children.Length; i++)
            {
                BoundingBox bounds = this.children[i].bounds;
                if (bounds.Contains(point) == ContainmentType.Contains)
                {
                    // The child's result is not passed on, so this returns true even when the
                    // child refused a duplicate.
                    this.children[i].AddPoint(point);
                    return true;
                }
            }

            return false;
        }

        private void Split()
        {
            this.children = new OctTreeNode[8];
            BoundingBox[] bounds = this.bounds.Split();

            for (int i = 0; i < bounds.Length; i++)
                this.children[i] = new OctTreeNode(bounds[i], this.maxElements);

            for (int elementI = 0; elementI < this.elements.Count; elementI ++)
            {
                for (int childI = 0; childI < bounds.Length; childI ++)
                {
                    BoundingBox bounds2 = this.children[childI].bounds;
                    if (bounds2.Contains(this.elements[elementI]) == ContainmentType.Contains)
                    {
                        this.children[childI].AddPoint(this.elements[elementI]);
                        break;
                    }
                }
            }

            this.elements.Clear();
        }

    }
}
