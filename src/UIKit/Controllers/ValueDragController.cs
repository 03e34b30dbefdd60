using System;
using SeldaVik.Core.Input;
using SharpDX;

namespace SeldaVik.UIKit.Controllers
{
    /// <summary>
    /// Helper primitive for controls that value changes by dragging around
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ValueDragController
    {
        /// <summary>
        /// Indicates if dragging operation is active
        /// </summary>
        public bool IsDragging { get; private set; }

        /// <summary>
        /// Represents dragging speed on each drag axis
        /// </summary>
        public Vector2 DragSpeed = Vector2.One;

        /// <summary>
        /// Bounds to change value by dragging across each axis.
        /// Dragging far left or far right on X axis will extend Value property on each endpoints of the specified bounds.
        /// </summary>
        public RectangleF DragBounds;

        private Vector2 value;
        private Vector2 originalValue;
        private Vector2 previousPosition;

        private bool enabled = true;

        /// <summary>
        /// Gets or sets value that indicates if this controller is enabled
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    if (!enabled)
                    {
                        // Turning the controller off cancels a drag without raising EndDrag.
                        IsDragging = false;
                    }
                }
            }
        }

        /// <summary>
        /// Swizzle override routine for replacing dragging logic.
        /// </summary>
        public Func<Vector2, Vector2> CustomSwizzle { get; set; }

        /// <summary>
        /// Event launched when value change due to dragging
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Event launched when dragging ends
        /// </summary>
        public event EventHandler EndDrag;

        /// <summary>
        /// Gets or sets value which this controller is listening drags
        /// </summary>
        public Vector2 Value
        {
            get
            {
                return value;
            }

            set
            {
                // Each component is kept in [0, 1]. ValueChanged fires only on a real change, so
                // pushing further past a bound raises nothing.
                var fxNewValue = Vector2.Clamp(value, Vector2.Zero, Vector2.One);
                if (fxNewValue != this.value)
                {
                    this.value = fxNewValue;
                    if (ValueChanged != null)
                    {
                        ValueChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets value at time of drag start
        /// </summary>
        public Vector2 OriginalValue
        {
            get
            {
                return originalValue;
            }
        }

        /// <summary>
        /// Performs ending drag operation as if performed by mouse
        /// </summary>
        public void DoEndDrag()
        {
            // This ignores Enabled and raises EndDrag even when no drag is active.
            IsDragging = false;
            if (EndDrag != null)
            {
                EndDrag(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handles mouse down event for dragging
        /// </summary>
        /// <param name="args"></param>
        public bool OnMouseDown(MouseStateEventArgs args)
        {
            if (!Enabled)
            {
                return false;
            }

            // A second press during a drag is ignored, so OriginalValue keeps the value from the
            // first press.
            if (args.LeftButton && !IsDragging)
            {
                IsDragging = true;
                originalValue = Value;
                previousPosition = args.Position;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles mouse up events for dragging
        /// </summary>
        /// <param name="args"></param>
        public void OnMouseUp(MouseStateEventArgs args)
        {
            if (!Enabled)
            {
                return;
            }

            // A release ends the drag only when args still reports the left button.
            if (args.LeftButton && IsDragging)
            {
                IsDragging = false;
                if (EndDrag != null)
                {
                    EndDrag(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Handles mouse move events for dragging
        /// </summary>
        /// <param name="args"></param>
        public void OnMouseMove(MouseStateEventArgs args)
        {
            if (!Enabled)
            {
                return;
            }

            if (args.LeftButton && IsDragging)
            {
                var fxCurrentPosition = args.Position;
                var fxDragDelta = fxCurrentPosition - previousPosition;
                var fxDragSizeInverse = new Vector2(1.0f / DragBounds.Width, 1.0f / DragBounds.Height);
                // Screen Y grows downward, so Y is negated to make an upward drag raise the value.
                // With DragBounds 200 wide and DragSpeed.X 1, a 50-pixel move right adds 50 / 200
                // = 0.25 to X.
                var fxValueDelta = new Vector2(fxDragDelta.X * fxDragSizeInverse.X * DragSpeed.X, -fxDragDelta.Y * fxDragSizeInverse.Y * DragSpeed.Y);
                // CustomSwizzle gets the already scaled delta, and its result is still clamped by
                // Value.
                var fxNewValue = value + ((CustomSwizzle == null) ? fxValueDelta : CustomSwizzle(fxValueDelta));

                // The anchor moves on every step even when the result is clamped, so travel past a
                // bound is dropped and dragging back changes the value at once.
                previousPosition = fxCurrentPosition;

                Value = fxNewValue;
            }
        }
    }
}
