/*
 * Follows whichever FlareControl an OutputWindowCollector reports as focused and re-raises that
 * control's mouse and keyboard events from one place, so subscribers need not track focus changes.
 * On each FocusedControlChanged it unhooks the previous control and hooks the new one, so at most
 * one control is subscribed at a time. Senders are passed through, so handlers still see which
 * control raised an event. Dispose stops following the collector and unhooks the current control.
 */
using System;

namespace SeldaVik.Core.Input
{
    public class FocusedControlEventDispatcher : IDisposable
    {
        private readonly OutputWindowCollector windowCollector;
        private FlareControl focusedControl;

        #region Mouse
        public event EventHandler<MouseStateEventArgs> MouseDown;
        public event EventHandler<MouseStateEventArgs> MouseMove;
        public event EventHandler<MouseStateEventArgs> MouseUp;
        public event EventHandler<MouseWheelStateEventArgs> MouseWheel;
        #endregion

        #region Keyboard
        public event EventHandler<KeyStateEventArgs> PreviewKeyDown;
        public event EventHandler<KeyStateEventArgs> KeyDown;
        public event EventHandler<KeyStateEventArgs> KeyUp;
        public event EventHandler<KeyPressStateEventArgs> KeyPress;
        #endregion

        public FlareControl FocusedControl{ get{ return focusedControl; } }

        /// <summary>
        /// Until the collector first raises FocusedControlChanged, no control is hooked and
        /// FocusedControl is null, even if a control already has focus.
        /// </summary>
        public FocusedControlEventDispatcher(OutputWindowCollector windowCollector)
        {
            this.windowCollector = windowCollector;
            this.windowCollector.FocusedControlChanged += FocusedControlChanged;
        }

        private void FocusedControlChanged(object sender, EventArgs e)
        {
            DetachControl(focusedControl);
            // A null result from the collector is accepted: AttachControl then subscribes nothing
            // and the dispatcher raises no events.
            focusedControl = windowCollector.FocusedControl;
            AttachControl(focusedControl);
        }

        private void AttachControl(FlareControl control)
        {
            // Detaches whatever is stored before replacing it, so a direct call cannot leave the
            // old control subscribed. When called from FocusedControlChanged, this detach finds
            // the new control not yet subscribed, and removing a handler that is absent has no
            // effect.
            DetachControl(focusedControl);
            focusedControl = control;

            if (focusedControl != null)
            {
                // mouse
                
                focusedControl.MouseDown += OnMouseDown;
                focusedControl.MouseMove += OnMouseMove;
                focusedControl.MouseUp += OnMouseUp;
                focusedControl.MouseWheel += OnMouseWheel;

                // keyboard

                focusedControl.KeyDown += OnKeyDown;
                focusedControl.PreviewKeyDown += OnPreviewKeyDown;
                focusedControl.KeyUp += OnKeyUp;
                focusedControl.KeyPress += OnKeyPress;
            }
        }

        /// <summary>
        /// Each forwarder copies its event to a local before the null test. A handler removed on
        /// another thread between the test and the call therefore cannot cause a call through null.
        /// </summary>
        private void OnMouseDown(object sender, MouseStateEventArgs e) { var h = MouseDown; if (h != null) h(sender, e); }
        private void OnMouseMove(object sender, MouseStateEventArgs e) { var h = MouseMove; if (h != null) h(sender, e); }
        private void OnMouseUp(object sender, MouseStateEventArgs e) { var h = MouseUp; if (h != null) h(sender, e); }
        private void OnMouseWheel(object sender, MouseWheelStateEventArgs e) { var h = MouseWheel; if (h != null) h(sender, e); }
        private void OnPreviewKeyDown(object sender, KeyStateEventArgs e) { var h = PreviewKeyDown; if (h != null) h(sender, e); }
        private void OnKeyDown(object sender, KeyStateEventArgs e) { var h = KeyDown; if (h != null) h(sender, e); }
        private void OnKeyUp(object sender, KeyStateEventArgs e) { var h = KeyUp; if (h != null) h(sender, e); }
        private void OnKeyPress(object sender, KeyPressStateEventArgs e) { var h = KeyPress; if (h != null) h(sender, e); }

        private void DetachControl(FlareControl control)
        {
            if (control != null)
            {
                // mouse
                control.MouseDown -= OnMouseDown;
                control.MouseMove -= OnMouseMove;
                control.MouseUp -= OnMouseUp;
                control.MouseWheel -= OnMouseWheel;

                // keyboard
                control.KeyDown -= OnKeyDown;
                control.PreviewKeyDown -= OnPreviewKeyDown;
                control.KeyUp -= OnKeyUp;
                control.KeyPress -= OnKeyPress;
            }
        }

        public void Dispose()
        {
            windowCollector.FocusedControlChanged -= FocusedControlChanged;
            // Unsubscribing from the collector first means a later focus change can no longer hook
            // a control once this one has been released.
            DetachControl(focusedControl);
            focusedControl = null;
        }
    }
}
