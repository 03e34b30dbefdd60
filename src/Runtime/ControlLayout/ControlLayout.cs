/*
 * Keeps a list of graph nodes placed on a grid of cells, each wrapped in a ControlNode whose
 * bounds are in cell units. RegisterNode adds a node at most once per Id and raises NodeAdded,
 * RemoveNode drops it by Id, and pixel rectangles come from multiplying cell bounds by the grid
 * snap. GlobalControlLayout holds one such layout with the default snap of 40.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SharpDX;
using SeldaVik.Core;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Runtime.ControlLayout
{
    public class ControlLayout
    {
        private readonly ControlLayoutGridSettings gridSettings;
        /// <summary>
        /// Nodes returns this list itself, so changes made through it bypass the Id check and the
        /// NodeAdded event.
        /// </summary>
        private List<ControlNode> controlNodes = new List<ControlNode>();

        public event EventHandler<GenericEventArgs<ControlNode>> NodeAdded;

        public ControlLayoutGridSettings GridSettings
        {
            get { return gridSettings; }
        }

        public List<ControlNode> Nodes
        {
            get { return controlNodes; }
        }

        public ControlLayout(ControlLayoutGridSettings gridSettings)
        {
            if (gridSettings == null) throw new ArgumentNullException("gridSettings");
            this.gridSettings = gridSettings;
        }

        public void RegisterNode(INode node)
        {
            // The default placement is one cell at the grid origin.
            RegisterNode(node, new Rectangle(0, 0, 1, 1));
        }

        public void RegisterNode(INode node, Rectangle rect)
        {
            // A node whose Id is already registered is ignored silently and no event is raised.
            if (this.IndexOf(node.Id) == -1)
            {
                ControlNode controlNode = new ControlNode(node, rect);
                this.controlNodes.Add(controlNode);

                if (this.NodeAdded != null)
                    this.NodeAdded(this, new GenericEventArgs<ControlNode>(controlNode));
            }
        }

        private int IndexOf(Guid nodeId)
        {
            // Linear search by Id; -1 means not found.
            int result = -1;

            for (int i = 0; i < this.controlNodes.Count; i++)
            {
                if (this.controlNodes[i].Node.Id == nodeId)
                {
                    result = i;
                    break;
                }
            }

            return result;

        }

        public void RemoveNode(Guid nodeId)
        {
            int index = this.IndexOf(nodeId);

            // Removing an unknown Id does nothing, and no event is raised for removals.
            if (index != -1)
                this.controlNodes.RemoveAt(index);

        }
    }

    public class ControlLayoutGridSettings
    {
        private int gridSnap;

        public ControlLayoutGridSettings()
            : this(40)
        {
            // empty
        }

        public ControlLayoutGridSettings(int gridSnap)
        {
            this.gridSnap = gridSnap;
        }

        public int GridSnap
        {
            get { return this.gridSnap; }
            // Zero or negative values are ignored by the setter; the constructor stores any value
            // as given.
            set { if (value > 0) this.gridSnap = value; }
        }
    }

    public class ControlNode
    {
        private readonly INode node;

        private object nodeContent;

        public Rectangle SnappedBounds;
        public RectangleF OriginalBounds;

        public INode Node
        {
            get { return this.node; }
        }

        public object Content
        {
            get { return this.nodeContent; }
        }

        public ControlNode(INode node)
            : this(node, new Rectangle(0, 0, 1, 1))
        {
        }

        public ControlNode(INode node, Rectangle bounds)
        {
            this.node = node;
            // The node's content element is read once here and kept, not re-read later.
            this.nodeContent = node.InnerContent.ContentElement;
            this.SnappedBounds = bounds;
        }

        private RectangleF ApplySnap(int snapValue)
        {
            // Cells become pixels: bounds (2, 1, 3, 2) with snap 40 give (80, 40, 120, 80).
            int x = this.SnappedBounds.X * snapValue;
            int y = this.SnappedBounds.Y * snapValue;
            int w = this.SnappedBounds.Width * snapValue;
            int h = this.SnappedBounds.Height * snapValue;

            return new RectangleF(x, y, w, h);
        }

        public bool CheckHit(int x, int y, int snapValue)
        {
            RectangleF nodeRecangle = this.ApplySnap(snapValue);
            // Hit tests work in unshifted pixel space, with no origin offset.
            return nodeRecangle.Contains(x, y);
        }

        public bool CheckHit(RectangleF rectangle, int snapValue)
        {
            RectangleF nodeRecangle = this.ApplySnap(snapValue);
            return nodeRecangle.Intersects(rectangle);
        }

    }

    public static class ControlNodeExtensionMethods
    {
        public static RectangleF ApplyGridSettings(this ControlNode node, Vector2 origin, ControlLayoutGridSettings gridSettings)
        {
            Rectangle snappedBounds = node.SnappedBounds;
            float x = snappedBounds.X * gridSettings.GridSnap;
            float y = snappedBounds.Y * gridSettings.GridSnap;
            float w = snappedBounds.Width * gridSettings.GridSnap;
            float h = snappedBounds.Height * gridSettings.GridSnap;

            // Same scaling as ApplySnap plus the origin: with origin (10, 5) the example above
            // becomes (90, 45, 120, 80).
            return new RectangleF(x + origin.X, y + origin.Y, w, h);
        }

        public static void Resize(this ControlNode node, int width, int height)
        {
            // This assigns through the struct because SnappedBounds is a field; as a property the
            // assignment would not compile.
            node.SnappedBounds.Width = width;
            node.SnappedBounds.Height = height;
        }
    }

    public class GlobalControlLayout
    {
        private ControlLayout layout;

        public GlobalControlLayout()
        {
            this.layout = new ControlLayout(new ControlLayoutGridSettings());
        }

        public ControlLayout MainLayout
        {
            get { return this.layout; }
        }
    }
} //namespace
