/*
 * Wraps a single non-null delegate as an IMouseWheelListener; MouseWheel hands each wheel event's
 * arguments straight to it, and a null delegate is refused at construction.
 */
using System;

namespace SeldaVik.Core.Input
{
    public class DelegateMouseWheelListener : IMouseWheelListener
    {
        Action<MouseWheelStateEventArgs> mouseWheelAction;

        public DelegateMouseWheelListener(Action<MouseWheelStateEventArgs> mouseWheelAction)
        {
            if (mouseWheelAction == null) throw new ArgumentNullException("mouseWheelAction");

            this.mouseWheelAction = mouseWheelAction;
        }

        public void MouseWheel(MouseWheelStateEventArgs args)
        {
            mouseWheelAction(args);
        }
    }
}
