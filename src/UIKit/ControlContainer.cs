/*
 * Keeps an ordered list of child elements that are drawn through this control and that receive its
 * mouse input. AddChild adds a child only if it is not already in the list. RemoveChild removes a
 * child that is present. Each of these calls a virtual hook, so subclasses can react to the
 * change. Mouse events go to every child whose CheckHit accepts the position, each with the
 * position shifted to that child's top-left. Drawing moves the renderer to this control's origin
 * and draws the children in list order.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Input;
using SharpDX;
using SharpDX.Mathematics.Interop;

namespace SeldaVik.UIKit
{
    public class ControlContainer<TElement> : SingleControlBase where TElement : IUIElement
    {
        /// <summary>
        /// This is a read-only view of the same list, so it reflects later additions and removals
        /// without being fetched again.
        /// </summary>
        public IReadOnlyList<TElement> Children => children;
        
        private List<TElement> children = new List<TElement>();

        public void AddChild(TElement child)
        {
            // Duplicates are found with Contains, so adding a child that is already present does
            // nothing and does not call OnControlAdded.
            if (!children.Contains(child))
            {
                children.Add(child);
                OnControlAdded(child);
            }
        }

        public void RemoveChild(TElement child)
        {
            if (children.Contains(child))
            {
                OnBeforeControlRemoved(child);
                children.Remove(child);
                OnAfterControlRemoved(child);
            }
        }

        public void ClearChildren()
        {
            // Empties the list without calling OnBeforeControlRemoved or OnAfterControlRemoved for
            // the children it drops.
            children.Clear();
        }

        public ControlContainer(RectangleF bounds)
        {
            Bounds = bounds;
        }
        
        public IUIElement FindFirstMouseHit(MouseStateEventArgs mouseState)
        {
            // Returns the first child in list order whose CheckHit accepts the unshifted position,
            // or null when none does or the list is empty.
            for (var i = 0; i < children.Count; ++i)
            {
                var c = children[i];
                if (c.CheckHit(mouseState.Position))
                {
                    return c;
                }
            }
            return null;
        }
        
        public override void MouseDown(MouseStateEventArgs mouseState)
        {
            // Every hit child gets the event, not only the first. The child sees the position
            // minus its own top-left: (50, 30) over a child at (40, 10) arrives as (10, 20).
            for (var i = 0; i < children.Count; ++i)
            {
                var c = children[i];
                if (c.CheckHit(mouseState.Position))
                {
                    c.MouseDown(mouseState.FromPosition(mouseState.Position - c.Bounds.TopLeft));
                }
            }
        }
        
        public override void MouseMove(MouseStateEventArgs mouseState)
        {
            for (var i = 0; i < children.Count; ++i)
            {
                var c = children[i];
                if (c.CheckHit(mouseState.Position))
                {
                    c.MouseMove(mouseState.FromPosition(mouseState.Position - c.Bounds.TopLeft));
                }
            }
        }
        
        public override void MouseUp(MouseStateEventArgs mouseState)
        {
            for (var i = 0; i < children.Count; ++i)
            {
                var c = children[i];
                if (c.CheckHit(mouseState.Position))
                {
                    c.MouseUp(mouseState.FromPosition(mouseState.Position - c.Bounds.TopLeft));
                }
            }
        }
        
        protected override void OnDraw(IFlareUIRenderer renderer)
        {
            base.OnDraw(renderer);

            // The children are drawn offset by this control's position. The Restore after the loop
            // pairs with this Move.
            renderer.Move(Bounds.X, Bounds.Y, false);
            
            for (var i = 0; i < children.Count; ++i)
            {
                var c = children[i];
                // Children are drawn in list order, so a later child paints over an earlier one.
                c.Draw(renderer);
            }

            renderer.Restore();
        }

        protected virtual void OnControlAdded(TElement element)
        {
        }

        protected virtual void OnBeforeControlRemoved(TElement element)
        {
        }

        protected virtual void OnAfterControlRemoved(TElement element)
        {
        }
    }
}
