/*
 * Adapts four caller-supplied delegates to the IMouseListener interface. The down, move, up and
 * click callbacks each pass their MouseStateEventArgs unchanged to the delegate given for that
 * slot. Because the constructor throws ArgumentNullException for any null delegate, the callbacks
 * call their delegates without checking.
 */
using System;

namespace SeldaVik.Core.Input
{
    public class DelegateMouseListener : IMouseListener
    {
        Action<MouseStateEventArgs> mouseDownAction;
        Action<MouseStateEventArgs> mouseMoveAction;
        Action<MouseStateEventArgs> mouseUpAction;
        Action<MouseStateEventArgs> mouseClickAction;

        /// <summary>
        /// Parameter order is down, move, up, click. All four have the same delegate type, so
        /// passing them in a different order still compiles and wires them to the wrong events.
        /// </summary>
        public DelegateMouseListener(Action<MouseStateEventArgs> mouseDownAction,
                                     Action<MouseStateEventArgs> mouseMoveAction,
                                     Action<MouseStateEventArgs> mouseUpAction,
                                     Action<MouseStateEventArgs> mouseClickAction)
        {
            if (mouseDownAction == null) throw new ArgumentNullException("mouseDownAction");
            if (mouseMoveAction == null) throw new ArgumentNullException("mouseMoveAction");
            if (mouseUpAction == null) throw new ArgumentNullException("mouseUpAction");
            if (mouseClickAction == null) throw new ArgumentNullException("mouseClickAction");

            this.mouseDownAction = mouseDownAction;
            this.mouseMoveAction = mouseMoveAction;
            this.mouseUpAction = mouseUpAction;
            this.mouseClickAction = mouseClickAction;
        }

        public void MouseDown(MouseStateEventArgs args)
        {
            mouseDownAction(args);
        }

        public void MouseMove(MouseStateEventArgs args)
        {
            mouseMoveAction(args);
        }

        public void MouseUp(MouseStateEventArgs args)
        {
            mouseUpAction(args);
        }


        public void MouseClick(MouseStateEventArgs args)
        {
            mouseClickAction(args);
        }
    }
}
