using System;
using System.Collections.Generic;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime;
using SharpDX;
using System.Runtime.InteropServices;

using SeldaVik.API;
using SeldaVik.Graph.Interface;
using IInspectable = SeldaVik.Runtime.IInspectable;

namespace SeldaVik.Core.Model.Graph
{
    /// <summary>
    /// Represents a graphical node of arbitrary type located at a certain position.
    /// </summary>
    [ComVisible(false)]
    public class Node : INode, IInspectable
    {
        /// <summary>
        /// Set only by Initialize. Until then Title, NodeContainer, ParentPatch, CreationArguments,
        /// Metadata and Parameters throw NullReferenceException, and NodeInstance returns null.
        /// </summary>
        IContent innerContent;
        NodeRuntimeArgs runtime;
        RectangleF contentBounds;

        public ErrorStatus ErrorStatus;

        #region properties

        public Guid Id { get; protected set; }
        public string Name { get; protected set; }
        /// <summary>
        /// Gets the node title.
        /// </summary>
        public string Title { get { return runtime.NodeContainer.Title.Value; } }

        /// <summary>
        /// Gets or sets a value indicating whether this node is read only.
        /// </summary>
        /// <value><c>true</c> if this instance is read only.; otherwise, <c>false</c>.</value>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this node is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this node is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsVisible { get; set; }

        public float PositionX { get; private set; }
        public float PositionY { get; private set; }
        public float Width { get; private set; }
        public float Height { get; private set; }
        public RectangleF ContentBounds { get { return contentBounds; } }

        /// <summary>
        /// Occurs when the node inner content was changed.
        /// </summary>
        public event EventHandler ContentChanged;
        public event EventHandler ContentVisibilityChanged;

        /// <summary>
        /// Gets or sets the inner content.
        /// </summary>
        /// <value>
        /// The inner content.
        /// </value>
        public IContent InnerContent
        {
            get { return innerContent; }
            set
            {
                // Compares references, so assigning the same content again raises no
                // ContentChanged.
                if (innerContent != value)
                {
                    innerContent = value;

                    if (ContentChanged != null)
                        ContentChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the node metadata.
        /// </summary>
        public INodeMetadata Metadata
        {
            // Yields null when the creation arguments are missing, but still needs runtime to be
            // set.
            get { return runtime.CreationArgs != null ? runtime.CreationArgs.Metadata : null; }
        }

        /// <summary>
        /// Gets the node creation arguments.
        /// </summary>
        public NodeInstanceCreationArguments CreationArguments
        {
            get { return runtime.CreationArgs; }
        }

        /// <summary>
        /// Gets the parent patch.
        /// </summary>
        /// <value>
        /// The parent patch.
        /// </value>
        public IPatch ParentPatch
        {
            get { return runtime.ParentPatch; }
        }

        /// <summary>
        /// Gets the node container.
        /// </summary>
        public INodeContainer NodeContainer
        {
            get { return runtime.NodeContainer; }
        }

        /// <summary>
        /// Gets the node instance.
        /// </summary>
        public INodeInstance NodeInstance
        {
            // The only accessor that tolerates a node that was never initialized.
            get { return runtime != null ? runtime.NodeInstance : null; }
        }

        /// <summary>
        /// Occurs when the node is renamed.
        /// </summary>
        public event EventHandler Renamed;

        /// <summary>
        /// Occurs when node is moved.
        /// </summary>
        public event EventHandler Moved;

        /// <summary>
        /// Occurs when a new pin was added.
        /// </summary>
        public event PinEventHandler PinAdded;
        public event PinEventHandler BeforePinRemoved;
        public event PinEventHandler AfterPinRemoved;

        /// <summary>
        /// Gets a list of the pins.
        /// </summary>
        public IReadOnlyList<IPin> Pins { get { return pins; } }
        public List<Pin> PinList { get { return pins; } }

        /// <summary>
        /// Gets a value indicating whether this node instance is a patch.
        /// </summary>
        public bool IsPatch { get; protected set; }

        /// <summary>
        /// Gets this node instance as patch or null if this isn't a patch.
        /// </summary>
        public IPatchInstance AsPatch { get; protected set; }

        #endregion

        List<Pin> pins;
        bool folded;
        bool contentVisible;

        public bool firstdraw = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="Node"/> class.
        /// </summary>
        /// <param name="creationArguments">The creation arguments.</param>
        /// <exception cref="ArgumentNullException"><c>creationArguments</c> is <c>null</c>.</exception>
        public Node(
            NodeCreationArgs creationArguments)
        {
            // Leaves runtime unset, so Initialize must be called before most members are used.
            if (creationArguments == null)
                throw new ArgumentNullException("creationArguments");

            Id = creationArguments.Uid;
            Name = creationArguments.Name;
            PositionX = creationArguments.X;
            PositionY = creationArguments.Y;

            pins = new List<Pin>();
            IsReadOnly = false;
            IsVisible = true;
        }
        /// <summary>
        /// Gets a value indicating whether this node instance is showing the inner content.
        /// </summary>
        public bool IsContentVisible
        {
            get { return contentVisible; }
            set
            {
                // Raises ContentVisibilityChanged only on an actual change.
                if (contentVisible != value)
                {
                    contentVisible = value;
                    if (ContentVisibilityChanged != null)
                        ContentVisibilityChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Gets a value indicating whether this node instance is in the folded state - inner content and pins are hidden.
        /// </summary>
        public bool Folded
        {
            get { return folded; }
            set
            {
                if (folded != value)
                {
                    folded = value;
                    if (FoldedChanded != null)
                        FoldedChanded(this, new NodeEventArgs(this));
                }
            }
        }
        /// <summary>
        /// Swaps the Folded property value.
        /// </summary>
        public void ToggleFolding()
        {
            // The new value always differs from the old one, so FoldedChanded is always raised.
            Folded = !folded;
        }
        /// <summary>
        /// Occurs when the Folded property value was changed.
        /// </summary>
        public event NodeEventHandler FoldedChanded;

        /// <summary>
        /// Reassigns the id.
        /// </summary>
        /// <param name="uid">The uid.</param>
        public void ReassignId(Guid uid)
        {
            // Raises no event, so listeners keyed by the old Id are not told.
            Id = uid;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="runtimeArgs">The runtime arguments.</param>
        /// <exception cref="ArgumentNullException"><c>runtimeArgs</c> is <c>null</c>.</exception>
        public void Initialize(NodeRuntimeArgs runtimeArgs)
        {
            if (runtimeArgs == null)
                throw new ArgumentNullException("runtimeArgs");

            runtime = runtimeArgs;

            // Each call adds another handler, and none is removed here. Calling Initialize twice
            // makes Renamed fire twice per rename.
            runtime.NodeContainer.Renamed += container_Renamed;

            // IsPatch and AsPatch are only ever set to true here and are never reset if a later
            // call passes a non-patch instance.
            if (runtime.NodeInstance is IPatchInstance)
            {
                IsPatch = true;
                AsPatch = (IPatchInstance)runtime.NodeInstance;
            }

            // Pins may have been added before runtime existed, so their bounds are refreshed once
            // the node is set up.
            InvalidatePins();
        }

        void container_Renamed(object sender, EventArgs e)
        {
            if (Renamed != null)
                Renamed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Recalculate pins bounds for internal use.
        /// </summary>
        public void InvalidatePins()
        {
            for (int i = 0; i < pins.Count; i++)
                pins[i].Update();
        }

        /// <summary>
        /// Removes the pin together with all its links.
        /// </summary>
        /// <param name="pin">The pin.</param>
        public void RemovePin(object commandSource, Pin pin)
        {
            // Links are removed first, while the pin is still in the list and before either
            // removal event fires. The cast throws InvalidCastException if the parent patch does
            // not implement IInternalPatch.
            foreach (var link in ParentPatch.FindAllLinks(pin))
                ((IInternalPatch)runtime.ParentPatch).RemoveLink(commandSource, link);

            if (BeforePinRemoved != null)
                BeforePinRemoved(this, new PinEventArgs(pin));

            // Does nothing if the pin is not in the list, yet both removal events are still
            // raised.
            pins.Remove(pin);

            if (AfterPinRemoved != null)
                AfterPinRemoved(this, new PinEventArgs(pin));
        }

        /// <summary>
        /// Finds the parameter by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>Returns null if not found.</returns>
        public INodeParameter FindParameter(string name)
        {
            // The comparison is ordinal and case-sensitive, and the first match wins if names
            // repeat.
            for (int i = 0; i < this.NodeContainer.Parameters.Count; i++)
            {
                if (this.NodeContainer.Parameters[i].Name == name)
                    return this.NodeContainer.Parameters[i];
            }

            return null;
        }

        /// <summary>
        /// Adds the pin.
        /// </summary>
        /// <param name="pin">The pin.</param>
        public void AddPin(Pin pin)
        {
            // Nothing prevents the same pin from being added twice.
            pins.Add(pin);

            if (PinAdded != null)
                PinAdded(this, new PinEventArgs(pin));

            // Runs after PinAdded, so handlers still see the new pin's bounds from before this
            // refresh.
            InvalidatePins();
        }

        /// <summary>
        /// Moves the specified node.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public void Move(float x, float y)
        {
            // Relative move: moving (10, -5) from (100, 50) gives (110, 45). SetPosition is the
            // absolute form.
            PositionX += x;
            PositionY += y;

            // Pins are refreshed before Moved fires, so listeners read pin bounds that match the
            // new position.
            InvalidatePins();

            if (Moved != null)
                Moved(this, EventArgs.Empty);
        }

        /// <summary>
        /// Updates the bounds.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public void UpdateBounds(float width, float height, RectangleF contentBounds)
        {
            // Raises no event and does not touch pins, so callers must redraw on their own.
            this.Width = width;
            this.Height = height;
            this.contentBounds = contentBounds;
        }

        /// <summary>
        /// Sets the position.
        /// </summary>
        /// <param name="v">The v.</param>
        public void SetPosition(object commandSource, Vector2 v)
        {
            SetPosition(commandSource, v.X, v.Y);
        }

        /// <summary>
        /// Sets the position.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public void SetPosition(object commandSource, float x, float y)
        {
            // Absolute, unlike Move. The order of pin refresh and Moved matches Move.
            PositionX = x;
            PositionY = y;

            InvalidatePins();

            if (Moved != null)
                Moved(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        public IReadOnlyList<IParameter> Parameters
        {
            get { return runtime.NodeContainer.Parameters; }
        }
    }
}
