/*
 * Arranges its children in a single row or column and sizes its own bounds to their combined
 * extent. Changes to orientation, spacing, the child list or the panel's bounds each rerun
 * InvalidateLayout unless isLayoutSuspended is set. SuspendLayout and ResumeLayout let a caller
 * batch several changes into one pass. InvalidateLayout sets the same flag while it runs, so its
 * own Bounds assignment does not start another pass. The suspension is a single flag, not a
 * counter, so any ResumeLayout call ends it.
 */
using SeldaVik.Hud.Base.Layout;
using SharpDX;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Places children one after another along the orientation and shrinks or grows its own bounds
    /// to fit them.
    /// </summary>
    public class StackPanel<TElement> : ControlContainer<TElement> where TElement : IUIElement
    {
        /// <summary>
        /// One flag serves two purposes: it lets callers batch changes, and it blocks re-entry
        /// during a layout pass. InvalidateLayout clears it on exit.
        /// </summary>
        private bool isLayoutSuspended;
        private Orientation orientation;
        private float spacing;

        public Orientation Orientation
        {
            get => orientation;
            set
            {
                if (orientation != value)
                {
                    orientation = value;
                    
                    // The hook runs before the layout pass, and it still runs while layout is
                    // suspended.
                    OnOrientationChanged();

                    if (!isLayoutSuspended)
                    {
                        InvalidateLayout();   
                    }
                }
            }
        }

        public float Spacing
        {
            get => spacing;
            set
            {
                if (spacing != value)
                {
                    spacing = value;

                    if (!isLayoutSuspended)
                    {
                        InvalidateLayout();   
                    }
                }
            }
        }

        public void AddChildren(params TElement[] children)
        {
            // This overload batches by default. It ends any suspension the caller had already set,
            // because ResumeLayout clears the flag.
            AddChildren(true, children);
        }
        
        /// <summary>
        /// When suspended, the layout runs once after all children are added instead of once per
        /// child.
        /// </summary>
        public void AddChildren(bool suspend, params TElement[] children)
        {
            if (suspend)
            {
                SuspendLayout();
                
                for (var i = 0; i < children.Length; ++i)
                {
                    AddChild(children[i]);
                }
                
                ResumeLayout();   
            }
            else
            {
                for (var i = 0; i < children.Length; ++i)
                {
                    AddChild(children[i]);
                }
            }
        }
        
        /// <summary>
        /// This chains to the origin constructor, which already sets orientation, so the assignment
        /// here repeats it.
        /// </summary>
        public StackPanel(Orientation defaultOrientation = Orientation.Horizontal) : this(Vector2.Zero, defaultOrientation)
        {
            orientation = defaultOrientation;
        }
        
        public StackPanel(Vector2 origin, Orientation defaultOrientation = Orientation.Horizontal) : base(new RectangleF(origin.X, origin.Y, 0, 0))
        {
            orientation = defaultOrientation;
        }
        
        public void SuspendLayout()
        {
            isLayoutSuspended = true;
        }

        /// <summary>
        /// Passing false only clears the flag. Positions and bounds stay as they were until the
        /// next change triggers a layout.
        /// </summary>
        public void ResumeLayout(bool rebuildLayout = true)
        {
            isLayoutSuspended = false;
            if (rebuildLayout)
            {
                InvalidateLayout();
            }
        }

        protected override void OnControlAdded(TElement element)
        {
            base.OnControlAdded(element);

            if (!isLayoutSuspended)
            {
                InvalidateLayout();
            }
        }
        
        protected override void OnAfterControlRemoved(TElement element)
        {
            base.OnAfterControlRemoved(element);
            
            if (!isLayoutSuspended)
            {
                InvalidateLayout();
            }
        }

        protected override void OnBoundsChanged()
        {
            base.OnBoundsChanged();
            
            if (!isLayoutSuspended)
            {
                InvalidateLayout();
            }
        }

        /// <summary>
        /// The flag blocks re-entry, since assigning Bounds at the end raises OnBoundsChanged.
        /// </summary>
        protected void InvalidateLayout()
        {
            isLayoutSuspended = true;

            if (orientation == Orientation.Horizontal)
            {
                var offsetX = 0.0f;
                // With no children the height stays zero, so an empty panel gets that as
                // its height.
                var maxHeight = 0.0f;
                
                for (var i = 0; i < Children.Count; ++i)
                {
                    var child = Children[i];
                    // Each child's Bounds is read after the child is moved, so the offsets and
                    // maximum use the values that follow the move.
                    child.Move(offsetX, 0);

                    offsetX += child.Bounds.Width;
                    
                    maxHeight = (maxHeight > child.Bounds.Height) ? maxHeight : child.Bounds.Height;

                    // Spacing goes only between children; for example, widths 10 and 20 with
                    // spacing 5 give a total width of 35.
                    if (i < Children.Count - 1)
                    {
                        offsetX += spacing;
                    }
                }

                // Only the width and height are replaced. The panel's X and Y stay where they are,
                // so the panel grows or shrinks to the right and downward.
                Bounds = new RectangleF(Bounds.X, Bounds.Y, offsetX, maxHeight);
            }
            else
            {
                var offsetY = 0.0f;
                var maxWidth = 0.0f;
                
                for (var i = 0; i < Children.Count; ++i)
                {
                    var child = Children[i];
                    child.Move(0.0f, offsetY);

                    // Vertical example: child heights 10 and 20 with spacing 5 give a total height
                    // of 35, and the width becomes that of the widest child.
                    offsetY += child.Bounds.Height;
                    
                    maxWidth = (maxWidth > child.Bounds.Width) ? maxWidth : child.Bounds.Width;

                    if (i < Children.Count - 1)
                    {
                        offsetY += spacing;
                    }
                }

                Bounds = new RectangleF(Bounds.X, Bounds.Y, maxWidth, offsetY);
            }

            // From here on, changes to the panel trigger layout again, whatever the flag held
            // before this pass began.
            isLayoutSuspended = false;
        }

        protected virtual void OnOrientationChanged()
        {
        }
    }
}
