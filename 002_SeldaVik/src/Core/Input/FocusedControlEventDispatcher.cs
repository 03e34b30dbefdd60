using System;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// Forwards the input events of whichever FlareControl the window collector reports as focused,
    /// so subscribers don't need to re-subscribe when focus moves between windows.
    /// </summary>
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

        public FocusedControlEventDispatcher(OutputWindowCollector windowCollector)
        {
            this.windowCollector = windowCollector;
            // The constructor attaches to nothing, so no events are forwarded until the first
            // focus change.
            this.windowCollector.FocusedControlChanged += FocusedControlChanged;
        }

        private void FocusedControlChanged(object sender, EventArgs e)
        {
            // Detaches from the old control first, so no control stays subscribed after focus
            // moves.
            DetachControl(focusedControl);
            focusedControl = windowCollector.FocusedControl;
            AttachControl(focusedControl);
        }

        private void AttachControl(FlareControl control)
        {
            // Detaching again is harmless, because removing a delegate that is not subscribed does
            // nothing.
            DetachControl(focusedControl);
            focusedControl = control;

            if (focusedControl != null)
            {
                // mouse
                
                focusedControl.MouseDown += MouseDown;
                focusedControl.MouseMove += MouseMove;
                focusedControl.MouseUp += MouseUp;
                focusedControl.MouseWheel += MouseWheel;

                // keyboard

                focusedControl.KeyDown += KeyDown;
                focusedControl.PreviewKeyDown += PreviewKeyDown;
                focusedControl.KeyUp += KeyUp;
                focusedControl.KeyPress += KeyPress;
            }
        }

        private void DetachControl(FlareControl control)
        {
            if (control != null)
            {
                // mouse
                control.MouseDown -= MouseDown;
                control.MouseMove -= MouseMove;
                control.MouseUp -= MouseUp;
                control.MouseWheel -= MouseWheel;

                // keyboard
                control.KeyDown -= KeyDown;
                control.PreviewKeyDown -= PreviewKeyDown;
                control.KeyUp -= KeyUp;
                control.KeyPress -= KeyPress;
            }
        }

        public void Dispose()
        {
            // Unsubscribes first so no focus change can re-attach during teardown.
            windowCollector.FocusedControlChanged -= FocusedControlChanged;
            DetachControl(focusedControl);
            focusedControl = null;
        }
    }
}
