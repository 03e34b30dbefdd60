/*
 * Lays out a grid of child elements in rows and columns and forwards focus, drawing and input to
 * them. Concrete grids supply each cell through CreateControl, which the constructor and
 * RecreateControls call row by row with a running x and y offset and a flat index equal to row ×
 * ColumnCount + column. Changing RowCount or ColumnCount discards and rebuilds every child.
 * Assigning Bounds keeps the children and splits the new size evenly among them. Draw shifts the
 * renderer to the grid origin, and the mouse and pointer handlers hand each hit child a position
 * relative to that child's top-left.
 */
namespace SeldaVik.UIKit
{
    using System;
    using System.Collections.Generic;
    using Core.Input;
    using SharpDX;

    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class AbstractGridControl<TElement> : IUIElement, IKeyboardListener, IMouseListener, IElementRenderView, IMouseWheelListener, IPointerListener, IUIElementContainer<TElement> where TElement : IUIElement
    {
        public event EventHandler BoundsChanged;

        /// <summary>
        /// Backing field for Bounds. The constructor and RecreateControls write it directly, which
        /// skips the even re-layout of children and the event that the Bounds setter performs.
        /// </summary>
        private RectangleF bounds;

        public IReadOnlyList<TElement> Children => children;

        /// <summary>
        /// Children are kept in row-major order. InvalidateChildren and the flat index passed to
        /// CreateControl both rely on this order, so cell (r, c) sits at r × ColumnCount + c.
        /// </summary>
        protected List<TElement> children = new List<TElement>();

        public RectangleF Bounds
        {
            get { return bounds; }
            // A different rectangle resizes every existing child to an equal share before
            // BoundsChanged is raised, so handlers already see the new child layout.
            set
            {
                if (bounds != value)
                {
                    this.bounds = value;
                    InvalidateChildren();
                    if (this.BoundsChanged != null) this.BoundsChanged(this, EventArgs.Empty);
                }
            }
        }

        public bool CanFocus => false;

        public bool EnableUserInput { get; set; } = true;

        public string Name { get; set; }

        public object UserData { get; set; }

        private int rowCount;
        public int RowCount
        {
            get { return rowCount; }
            set
            {
                // Zero, negative and unchanged counts are ignored. Any accepted change rebuilds
                // all children through SetRowColumn, so the previous child instances and their
                // state are replaced.
                if (rowCount != value && value > 0)
                {
                    this.rowCount = value;
                    this.SetRowColumn(rowCount, columnCount);
                }
            }
        }

        private int columnCount;
        public int ColumnCount
        {
            get { return columnCount; }
            set
            {
                // Same rule as RowCount: only a positive, different value triggers a full rebuild.
                if (columnCount != value && value > 0)
                {
                    this.columnCount = value;
                    this.SetRowColumn(rowCount, columnCount);
                }
            }
        }

        /// <summary>
        /// Builds the first cells at grid-local offsets and sizes the grid from the last created
        /// cell, so 20 × 20 cells in 1 row and 3 columns give bounds of 60 × 20 at (x, y).
        /// CreateControl runs here, before any derived constructor body, so it can only rely on
        /// derived fields that have initialisers.
        /// </summary>
        public AbstractGridControl(string name, float x, float y, int rowCount, int columnCount)
        {
            RectangleF toSet = new RectangleF(x, y, 0, 0);

            this.rowCount = rowCount;
            this.columnCount = columnCount;

            float xoffset = 0, yoffset = 0;
            int idxcount = 0;
            TElement lastchild = default(TElement);

            for (int r = 0; r < RowCount; r++)
            {
                // Cells start at x 0 and y 0 in grid-local coordinates, the same as in rebuilt
                // grids.
                xoffset = 0;
                for (int c = 0; c < ColumnCount; c++)
                {
                    var element = CreateControl(xoffset, yoffset, idxcount);
                    this.children.Add(element);
                    xoffset += element.Bounds.Width;
                    idxcount++;
                    lastchild = element;
                }
                // Each row moves down by the height of its last cell, just as x moves right by
                // each cell's own width.
                yoffset += lastchild.Bounds.Height;
            }
            // The total size assumes every cell matches the last one. BoundsChanged is not raised
            // here because the field is set directly.
            toSet.Width = lastchild.Bounds.Width * ColumnCount;
            toSet.Height = lastchild.Bounds.Height * RowCount;
            this.bounds = toSet;
        }

        /// <summary>
        /// Stores both counts without checking them and then rebuilds. Derived grids call it to
        /// switch between one row and one column.
        /// </summary>
        public virtual void SetRowColumn(int rowcount, int columncount)
        {
            this.rowCount = rowcount;
            this.columnCount = columncount;
            RecreateControls();
        }

        /// <summary>
        /// Replaces every child with a new one from CreateControl and keeps the grid's position. It
        /// then resizes the grid to the last cell's width × ColumnCount by its height × RowCount
        /// and raises BoundsChanged. The new children keep the sizes CreateControl gave them, not
        /// an even share of the old bounds.
        /// </summary>
        protected virtual void RecreateControls()
        {
            this.children.Clear();

            float xoffset = 0, yoffset = 0;
            int idxcount = 0;

            TElement lastchild = default(TElement);

            for (int r = 0; r < RowCount; r++)
            {
                xoffset = 0;
                for (int c = 0; c < ColumnCount; c++)
                {
                    var element = CreateControl(xoffset, yoffset, idxcount);
                    this.children.Add(element);
                    xoffset += element.Bounds.Width;
                    idxcount++;
                    lastchild = element;
                }
                yoffset += lastchild.Bounds.Height;
            }
            var maxwidth = lastchild.Bounds.Width * ColumnCount;
            var maxheight = lastchild.Bounds.Height * RowCount;
            this.bounds = new RectangleF(this.bounds.X, this.bounds.Y, maxwidth, maxheight);

            if (BoundsChanged != null) BoundsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gives every child an equal cell of the current bounds, in row-major order. Example:
        /// bounds of 90 × 40 with 2 rows and 3 columns give 30 × 20 cells at x 0, 30 and 60 and at
        /// y 0 and 20. Children are indexed by position, so the list must hold RowCount ×
        /// ColumnCount elements.
        /// </summary>
        private void InvalidateChildren()
        {
            float xlocalsize = bounds.Width / ColumnCount;
            float ylocalsize = bounds.Height / RowCount;
            float yoffset = 0;

            int idx = 0;

            for (int r = 0; r < RowCount; r++)
            {
                float xroll = 0;
                for (int c = 0; c < ColumnCount; c++)
                {
                    var element = children[idx];
                    var newbounds = new RectangleF(xroll, yoffset, xlocalsize, ylocalsize);
                    element.Bounds = newbounds;
                    xroll += xlocalsize;
                    idx++;
                }
                yoffset += ylocalsize;
            }
        }

        /// <summary>
        /// Focus changes are passed to all children, since the grid itself reports that it cannot
        /// take focus.
        /// </summary>
        public void OnFocus()
        {
            for (int i = 0; i < children.Count; i++)
            {
                var child = children[i];
                child.OnFocus();
            }
        }

        public void OnLostFocus()
        {
            for (int i = 0; i < children.Count; i++)
            {
                var child = children[i];
                child.OnLostFocus();
            }
        }


        public void Draw(IFlareUIRenderer renderer)
        {
            // Moves the renderer to the grid origin so that children draw at their grid-local
            // bounds. Restore undoes the move after the last child.
            renderer.Move(bounds.X, bounds.Y, false);
            for (int i = 0; i < children.Count; i++)
            {
                var child = children[i];
                child.Draw(renderer);
            }
            renderer.Restore();
        }

        /// <summary>
        /// Wheel input is accepted but not passed on to children.
        /// </summary>
        public void MouseWheel(MouseWheelStateEventArgs args)
        {
        }

        /// <summary>
        /// Unlike MouseDown, MouseUp and MouseMove, a click reaches each hit child with the
        /// position unchanged, not shifted to the child's top-left.
        /// </summary>
        public void MouseClick(MouseStateEventArgs args)
        {
            if (EnableUserInput)
            {
                foreach (var child in children)
                {
                    if (child.CheckHit(args.Position))
                    {
                        child.MouseClick(args);
                    }
                }
            }
        }

        /// <summary>
        /// Keyboard events reach every child, whether or not it is under the pointer, as long as
        /// EnableUserInput is set.
        /// </summary>
        public virtual void KeyPress(KeyPressStateEventArgs args)
        {
            if (EnableUserInput)
            {
                foreach (var child in children)
                {
                    child.KeyPress(args);
                }
            }
        }

        public virtual void KeyDown(KeyStateEventArgs args)
        {
            if (EnableUserInput)
            {
                foreach (var child in children)
                {
                    child.KeyDown(args);
                }
            }
        }

        public virtual void PreviewKeyDown(KeyStateEventArgs args)
        {
            if (EnableUserInput)
            {
                foreach (var child in children)
                {
                    child.PreviewKeyDown(args);
                }
            }
        }
        public virtual void KeyUp(KeyStateEventArgs args)
        {
            if (EnableUserInput)
            {
                foreach (var child in children)
                {
                    child.KeyUp(args);
                }
            }
        }

        public virtual void MouseDown(MouseStateEventArgs args)
        {
            if (EnableUserInput)
            {
                for (int i = 0; i < this.children.Count; i++)
                {
                    var child = this.children[i];
                    // Every child whose CheckHit accepts the position gets the event, so
                    // overlapping cells would each receive it.
                    if (child.CheckHit(args.Position))
                    {
                        // The child gets an event built by FromPosition with the position made
                        // relative to its own top-left. For a child at (40, 0), a press at (45, 8)
                        // arrives as (5, 8).
                        var newpos = args.FromPosition(args.Position - child.Bounds.TopLeft);
                        child.MouseDown(newpos);
                    }
                }
            }
        }

        public virtual void MouseUp(MouseStateEventArgs args)
        {
            if (EnableUserInput)
            {
                for (int i = 0; i < this.children.Count; i++)
                {
                    var child = this.children[i];
                    if (child.CheckHit(args.Position))
                    {
                        var newpos = args.FromPosition(args.Position - child.Bounds.TopLeft);
                        child.MouseUp(newpos);
                    }
                }
            }
        }

        public virtual void MouseMove(MouseStateEventArgs args)
        {
            if (EnableUserInput)
            {
                for (int i = 0; i < this.children.Count; i++)
                {
                    var child = this.children[i];
                    if (child.CheckHit(args.Position))
                    {
                        var newpos = args.FromPosition(args.Position - child.Bounds.TopLeft);
                        child.MouseMove(newpos);
                    }
                }
            }
        }

        /// <summary>
        /// Called once per cell with the cell's grid-local top-left and its row-major index. The
        /// width and height of the returned element set the offset of the next cell and the size of
        /// the grid.
        /// </summary>
        protected abstract TElement CreateControl(float x, float y, int index);

        /// <summary>
        /// Holds one value meant for every child of a container. Setting a different value runs
        /// updateAction on each current child in order. Children created later, for example by a
        /// rebuild, only get the value at the next change.
        /// </summary>
        public class ChildProperty<TChildElement, TProperty>
        {
            private readonly IUIElementContainer<TChildElement> container;
            private TProperty value;
            private readonly Action<TChildElement, TProperty> updateAction;
            public ChildProperty(IUIElementContainer<TChildElement> container, TProperty defaultValue, Action<TChildElement, TProperty> updateAction)
            {
                this.container = container;
                this.value = defaultValue;
                this.updateAction = updateAction;
            }

            public TProperty Value
            {
                get { return this.value; }
                set
                {
                    // Null values are compared safely when TProperty is a reference type.
                    if (!EqualityComparer<TProperty>.Default.Equals(this.value, value))
                    {
                        this.value = value;
                        for (int i = 0; i < container.Children.Count; i++)
                        {
                            updateAction(container.Children[i], this.value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lets derived grids raise BoundsChanged, since the event can only be invoked from inside
        /// this class.
        /// </summary>
        protected void RaiseBoundsChanged()
        {
            if (BoundsChanged != null) BoundsChanged(this, EventArgs.Empty);
        }
        /// <summary>
        /// Pointer events use the same hit test and top-left shift as MouseDown.
        /// </summary>
        public void PointerDown(PointerStateEventArgs args)
        {
            if (EnableUserInput)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    var child = children[i];
                    if (child.CheckHit(args.Position))
                    {
                        var newpos = args.FromPosition(args.Position - child.Bounds.TopLeft);
                        child.PointerDown(newpos);
                    }
                }
            }
        }

        public void PointerMove(PointerStateEventArgs args)
        {
            if (EnableUserInput)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    var child = children[i];
                    if (child.CheckHit(args.Position))
                    {
                        var newpos = args.FromPosition(args.Position - child.Bounds.TopLeft);
                        child.PointerMove(newpos);
                    }
                }
            }
        }

        public void PointerUp(PointerStateEventArgs args)
        {
            if (EnableUserInput)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    var child = children[i];
                    if (child.CheckHit(args.Position))
                    {
                        var newpos = args.FromPosition(args.Position - child.Bounds.TopLeft);
                        child.PointerUp(newpos);
                    }
                }
            }
        }
    }
}
