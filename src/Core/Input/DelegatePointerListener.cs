/*
 * Implements IPointerListener by forwarding each pointer event to one of three delegates given at
 * construction.
 */
using System;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// Adapts three required delegates to IPointerListener.
    /// </summary>
    public class DelegatePointerListener : IPointerListener
    {
        /// <summary>
        /// Set once in the constructor and never reassigned.
        /// </summary>
        Action<PointerStateEventArgs> pointerDownAction;
        Action<PointerStateEventArgs> pointerMoveAction;
        Action<PointerStateEventArgs> pointerUpAction;

        public DelegatePointerListener(Action<PointerStateEventArgs> pointerDownAction,
                                       Action<PointerStateEventArgs> pointerMoveAction,
                                       Action<PointerStateEventArgs> pointerUpAction)
        {
            // Checking at construction means the forwarding methods never meet a null delegate.
            // Each argument must be given, even one that should do nothing.
            if (pointerDownAction == null) throw new ArgumentNullException("pointerDownAction");
            if (pointerMoveAction == null) throw new ArgumentNullException("pointerMoveAction");
            if (pointerUpAction == null) throw new ArgumentNullException("pointerUpAction");

            this.pointerDownAction = pointerDownAction;
            this.pointerMoveAction = pointerMoveAction;
            this.pointerUpAction = pointerUpAction;
        }

        /// <summary>
        /// The event arguments pass unchanged to the matching delegate. Any exception the delegate
        /// throws reaches the caller.
        /// </summary>
        public void PointerDown(PointerStateEventArgs args)
        {
            pointerDownAction(args);
        }

        public void PointerMove(PointerStateEventArgs args)
        {
            pointerMoveAction(args);
        }

        public void PointerUp(PointerStateEventArgs args)
        {
            pointerUpAction(args);
        }
    }
}
