/*
 * Base class for handling a control's mouse, wheel and keyboard input by overriding virtual
 * methods. The constructor builds a DelegateFormsRootControl on the control and registers this
 * instance as its mouse, wheel and keyboard listener, so the control's events reach these methods.
 * Every handler here is empty, so a subclass overrides only the events it needs.
 */
using SeldaVik.Core.Input;
using System;
using System.Windows.Forms;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Represents the UI handler to manage rendering and input events.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class UIRootControl : IMouseListener, IMouseWheelListener, IKeyboardListener, IDisposable
    {
        private DelegateFormsRootControl rootControl;

        /// <summary>
        /// Create an instance.
        /// </summary>
        /// <param name="control">Control instance</param>
        public UIRootControl(Control control)
        {
            if (control == null) { throw new ArgumentNullException("control"); }

            // No pointer listener is set, so pointer events end at the null listener that
            // DelegateFormsRootControl installs by default.
            rootControl = new DelegateFormsRootControl(control)
                            .WithMouseListener(this)
                            .WithMouseWheelListener(this)
                            .WithKeyboardListener(this);
        }

        public virtual void MouseClick(MouseStateEventArgs args) {}
        public virtual void MouseDown(MouseStateEventArgs args) {}
        public virtual void MouseMove(MouseStateEventArgs args) {}
        public virtual void MouseUp(MouseStateEventArgs args) {}
        public virtual void MouseWheel(MouseWheelStateEventArgs args) {}

        public virtual void PreviewKeyDown(KeyStateEventArgs args) {}
        public virtual void KeyDown(KeyStateEventArgs args) {}
        public virtual void KeyPress(KeyPressStateEventArgs args) {}
        public virtual void KeyUp(KeyStateEventArgs args) {}

        /// <summary>
        /// Detaches the control's event handlers through the inner root control; setting the field
        /// to null makes later calls no-ops.
        /// </summary>
        public void Dispose()
        {
            if(rootControl != null)
            {
                rootControl.Dispose();
                rootControl = null;
            }
        }
    }
}
