/*
 * Lays out up to three elements in a row, each stretched to the panel's height. The left element
 * keeps its width at the left edge, and the right element keeps its width at the right edge. The
 * center element takes the width between them. A rebuild runs when a slot is set, when the panel's
 * bounds change, or when the left or right element changes its own bounds. Each rebuild refills
 * the child list from the slots and sets each slot's bounds. SuspendLayout and ResumeLayout let
 * several slots be set with one rebuild at the end.
 */
using System;
using SharpDX;
using SharpDX.Mathematics.Interop;

namespace SeldaVik.UIKit
{
    public class DockPanel : ControlContainer<IUIElement>
    {
        private bool isLayoutSuspended;

        private IUIElement leftElement;
        private IUIElement centerElement;
        private IUIElement rightElement;

        public DockPanel(RectangleF bounds) : base(bounds)
        {
            
        }
        
        /// <summary>
        /// Unlike the side slots, the center element gets no BoundsChanged handler, so changes to
        /// its own bounds do not start a rebuild.
        /// </summary>
        public IUIElement CenterElement
        {
            get => centerElement;
            set
            {
                if (centerElement != value)
                {
                    centerElement = value;
                    if (!isLayoutSuspended)
                    {
                        InvalidateLayout();
                    }
                }
            }
        }

        public IUIElement LeftElement
        {
            get => leftElement;
            set
            {
                // The handler moves from the old element to the new one, so a replaced element no
                // longer starts rebuilds. A null value simply empties the slot.
                if (leftElement != value)
                {
                    if (leftElement != null)
                    {
                        leftElement.BoundsChanged -= ChildBoundsChanged;
                    }

                    leftElement = value;

                    if (leftElement != null)
                    {
                        leftElement.BoundsChanged += ChildBoundsChanged;
                    }
                    
                    if (!isLayoutSuspended)
                    {
                        InvalidateLayout();
                    }
                }
            }
        }

        public IUIElement RightElement
        {
            get => rightElement;
            set
            {
                if (rightElement != value)
                {
                    if (rightElement != null)
                    {
                        rightElement.BoundsChanged -= ChildBoundsChanged;
                    }

                    rightElement = value;
                    
                    if (rightElement != null)
                    {
                        rightElement.BoundsChanged += ChildBoundsChanged;
                    }

                    if (!isLayoutSuspended)
                    {
                        InvalidateLayout();
                    }
                }
            }
        }

        public void SuspendLayout()
        {
            isLayoutSuspended = true;
        }

        /// <summary>
        /// Passing false lifts the suspension without rebuilding, so slots set while suspended keep
        /// their old layout until the next rebuild.
        /// </summary>
        public void ResumeLayout(bool rebuildLayout = true)
        {
            isLayoutSuspended = false;
            if (rebuildLayout)
            {
                InvalidateLayout();
            }
        }
        
        /// <summary>
        /// Rebuilds even while layout is suspended. Because InvalidateLayout resets the flag when
        /// it finishes, this also ends any suspension.
        /// </summary>
        protected override void OnBoundsChanged()
        {
            base.OnBoundsChanged();
            InvalidateLayout();
        }

        private void ChildBoundsChanged(object sender, EventArgs e)
        {
            if (!isLayoutSuspended)
            {
                InvalidateLayout();
            }
        }
        
        /// <summary>
        /// The flag is raised during the rebuild so that BoundsChanged events fired by SetBounds on
        /// the side elements do not run this method again. At the end the flag is set to false,
        /// whatever its earlier value.
        /// </summary>
        protected void InvalidateLayout()
        {
            isLayoutSuspended = true;
            
            float availableWidth = Bounds.Width;
            float offsetX = 0;
            
            // Clearing and re-adding keeps the child list equal to the non-null slots, in the
            // order left, right, center. That order is also the drawing and hit-test order.
            ClearChildren();
            if (leftElement != null)
            {
                AddChild(leftElement);
                
                availableWidth -= leftElement.Bounds.Width;
                leftElement.SetBounds(0, 0, leftElement.Bounds.Width, Bounds.Height);
                // Only the left element's width shifts the center element; the right element
                // reduces only the available width.
                offsetX = leftElement.Bounds.Width;
            }
            if (rightElement != null)
            {
                AddChild(rightElement);
                
                availableWidth -= rightElement.Bounds.Width;
                rightElement.SetBounds(Bounds.Width - rightElement.Bounds.Width, 0, rightElement.Bounds.Width, Bounds.Height);
            }
            if (centerElement != null)
            {
                AddChild(centerElement);

                // For example, a panel width of 300 with a left width of 50 and a right width of
                // 80 gives the center x = 50 and width 170. If the two sides together are wider
                // than the panel, this width comes out negative.
                centerElement.SetBounds(offsetX, 0, availableWidth, Bounds.Height);
            }

            isLayoutSuspended = false;
        }
    }
}
