/*
 * Event data that carries the control raising an event, typed as its concrete control class; a
 * null control is rejected at construction.
 */
using System;

namespace SeldaVik.UIKit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class ControlEventArgs<TControl> : EventArgs
        where TControl : IUIElement
    {
        private readonly TControl control;

        public TControl Control
        {
            get { return control; }
        }

        public ControlEventArgs(TControl control)
        {
            if (control == null)
                throw new ArgumentNullException("control");
            this.control = control;
        }
    }
}
