using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Runtime.Graph;
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Model.Graph
{
    /// <summary>
    /// Represents a generic node pin.
    /// </summary>
    [ComVisible(false)]
    public abstract class Pin : IPin
    {
        #region properties

        /// <summary>
        /// Gets the direction.
        /// </summary>
        public abstract PinDirection Direction { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get { return RawInstance.Name; } }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Pin" /> is horizontal.
        /// </summary>
        public bool Horizontal
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Pin"/> is visible.
        /// </summary>
        public bool IsVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Determines whether new links can be created from/to this <see cref="Pin"/>.
        /// </summary>
        /// <param name="otherpin">The other pin.</param>
        /// <returns>
        ///   <c>true</c> if allowed.
        /// </returns>
        public abstract bool AllowConnect(IPin otherpin, bool replace);

        /// <summary>
        /// Called when a new link is attached.
        /// </summary>
        /// <param name="otherpin">The other pin.</param>
        protected abstract void OnConnect(IPin otherpin);

        /// <summary>
        /// Called when attached link is going to be removed.
        /// </summary>
        /// <param name="otherpin">The other pin.</param>
        protected abstract void OnDisconnecting(IPin otherpin);

        /// <summary>
        /// Called when attached link was removed.
        /// </summary>
        /// <param name="otherpin">The other pin.</param>
        protected abstract void OnDisconnected(IPin otherpin);

        /// <summary>
        /// Gets a value indicating that this <see cref="Pin"/> is connected.
        /// </summary>
        public bool IsConnected { get { return RawInstance.IsConnected; } }

        /// <summary>
        /// Gets the parent node of this <see cref="Pin"/>.
        /// </summary>
        public INode ParentNode { get { return parentnode; } }

        /// <summary>
        /// Gets the raw pin instance.
        /// </summary>
        public IPinInstance RawInstance { get; protected set; }
        
        #endregion

        #region properties

        /// <summary>
        /// Gets the pin type.
        /// </summary>
        public abstract PinType PinType { get; }

        /// <summary>
        /// Gets the pins list connected with this <see cref="Pin"/>.
        /// </summary>
        public IReadOnlyList<IPin> ConnectedPins { get { return connectedpins; } }

        #endregion

        readonly INode parentnode;

        RectangleF bounds;
        RectangleF hitBounds;

        /// <summary>
        /// Offsets from the parent node's position. Bounds X and Y are always recomputed as node
        /// position plus these values.
        /// </summary>
        float offsetx = 0, offsety = 0;
        int order;

        public bool ishover;
        /// <summary>
        /// Initializes a new instance of the <see cref="Pin"/> class.
        /// </summary>
        /// <param name="parent">The parent node.</param>
        /// <param name="x">The initial x.</param>
        /// <param name="y">The initial y.</param>
        /// <param name="h">if set to <c>true</c> the pin is horizontal.</param>
        /// <exception cref="System.ArgumentNullException">
        /// <c>parent</c> is <c>null</c>.
        /// </exception>
        public Pin(INode parent, int x, int y, bool h)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            IsVisible = true;
            this.parentnode = parent;

            // The x and y given here only hold until the first Update. Update then places the pin
            // at the node position plus zero offsets. The default size is 5 by 5.
            bounds = new RectangleF(x, y, 5, 5);
            hitBounds = new RectangleF(x, y, 5, 5);

            this.connectedpins = new List<IPin>();
            this.Horizontal = h;

            this.Metadata = new PropertyMetadata("pin", 0);
        }

        public PropertyMetadata Metadata { get; protected set; }


        #region common

        /// <summary>
        /// Connects this pin to another pin, assumes that 
        /// connection is allowed.
        /// </summary>
        /// <param name="otherpin">The other pin.</param>
        public void Connect(IPin otherpin)
        {
            // The hook runs before the pin joins the list, so an override sees the list without
            // otherpin. Nothing stops duplicate entries.
            OnConnect(otherpin);

            connectedpins.Add(otherpin);
        }

        /// <summary>
        /// Disconnects the pins.
        /// </summary>
        /// <param name="otherpin">The other pin.</param>
        public void Disconnect(IPin otherpin)
        {
            // OnDisconnecting sees otherpin still listed and OnDisconnected sees it gone. Both
            // hooks run even if otherpin was never connected, and only one occurrence is removed.
            OnDisconnecting(otherpin);

            connectedpins.Remove(otherpin);

            OnDisconnected(otherpin);
        }

        #endregion

        #region bounds

        /// <summary>
        /// Gets the center of the pin bounds.
        /// </summary>
        public Vector2 Position { get { return bounds.Center; } }
        /// <summary>
        /// Resets the <see cref="Pin"/> state.
        /// </summary>
        public void Unselect()
        {
            ishover = false;
        }

        /// <summary>
        /// Moves the pin using parent-node relative coordinates.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public void SetBoundsRelative(float x, float y, float w, float h)
        {
            offsetx = x;
            offsety = y;

            // Only the size is stored here. X and Y come from Update.
            bounds.Width = w;
            bounds.Height = h;

            Update();
        }

        /// <summary>
        /// Gets the bounds.
        /// </summary>
        public RectangleF Bounds { get { return bounds; } }
        /// <summary>
        /// Gets the area for mouse hit test.
        /// </summary>
        public RectangleF HitBounds { get { return hitBounds; } }

        /// <summary>
        /// Moves the specified x.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public void Move(int x, int y)
        {
            // Replaces the offsets instead of adding to them, unlike Node.Move. The size is kept.
            offsetx = x;
            offsety = y;
            Update();
        }

        /// <summary>
        /// Recalculates the bounds.
        /// </summary>
        public void Update()
        {
            // The node position is read on every call, so this must run again after each node
            // move, as Node does.
            float currentX = ParentNode.PositionX;
            float currentY = ParentNode.PositionY;

            bounds.X = currentX + offsetx;
            bounds.Y = currentY + offsety;

            // RectangleF is a struct, so this copies the bounds. Inflate grows the copy by 3 on
            // each side: 5x5 at (10,10) becomes 11x11 at (7,7).
            hitBounds = bounds;
            hitBounds.Inflate(3, 3);
        }

        /// <summary>
        /// Occurs when Order value was changed.
        /// </summary>
        public event EventHandler OrderChanged;
        /// <summary>
        /// Gets or sets drawing order.
        /// </summary>
        public int Order
        {
            get
            {
                return order;
            }
            set
            {
                // OrderChanged is raised only when the value actually changes.
                if (order != value)
                {
                    order = value;

                    if (OrderChanged != null)
                        OrderChanged(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        List<IPin> connectedpins;
    }
}
