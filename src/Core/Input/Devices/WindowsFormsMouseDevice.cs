/*
 * Subscribes to the control's down, move, up, click and wheel events when constructed, and relays
 * each to the listeners attached at dispatch time, in attach order. Button events go to
 * IMouseListener instances and wheel events to a separate IMouseWheelListener list. Each Attach
 * method returns a handle that removes its listener, and Dispose unsubscribes from the control and
 * clears both lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SharpDX;

namespace SeldaVik.Core.Input.Devices
{
    /// <summary>
    /// Forwards the mouse and wheel events of one Windows Forms control to the attached listeners.
    /// </summary>
    [ComVisible(false)]
    public sealed class WindowsFormsMouseDevice : IMouseDevice, IDisposable
    {
        private readonly Control control;
        private readonly List<IMouseListener> listeners = new List<IMouseListener>();
        private readonly List<IMouseWheelListener> wheelListeners = new List<IMouseWheelListener>();

        public WindowsFormsMouseDevice(Control control)
        {
            this.control = control;
            control.MouseDown += OnMouseDown;
            control.MouseMove += OnMouseMove;
            control.MouseUp += OnMouseUp;
            control.MouseClick += OnMouseClick;
            control.MouseWheel += OnMouseWheel;
        }

        public IDisposable AttachListener(IMouseListener listener)
        {
            listeners.Add(listener);
            return new DelegateDisposable(() => listeners.Remove(listener));
        }

        public IDisposable AttachWheelListener(IMouseWheelListener listener)
        {
            wheelListeners.Add(listener);
            // Each handle removes from the list it was added to, so a wheel handle never touches
            // the button listeners.
            return new DelegateDisposable(() => wheelListeners.Remove(listener));
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            var args = e.AsMouseState();
            // Iterating over a copy keeps the loop valid when a listener detaches itself or
            // another listener during the call.
            foreach (var listener in listeners.ToArray()) listener.MouseDown(args);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            var args = e.AsMouseState();
            foreach (var listener in listeners.ToArray()) listener.MouseMove(args);
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            var args = e.AsMouseState();
            foreach (var listener in listeners.ToArray()) listener.MouseUp(args);
        }

        private void OnMouseClick(object sender, MouseEventArgs e)
        {
            var args = e.AsMouseState();
            foreach (var listener in listeners.ToArray()) listener.MouseClick(args);
        }

        private void OnMouseWheel(object sender, MouseEventArgs e)
        {
            // Wheel arguments are built here rather than through AsMouseState: only the
            // control-relative X and Y and the raw Delta are kept, with no button or click count.
            var args = new MouseWheelStateEventArgs(new Vector2(e.X, e.Y), e.Delta);
            foreach (var listener in wheelListeners.ToArray()) listener.MouseWheel(args);
        }

        public void Dispose()
        {
            control.MouseDown -= OnMouseDown;
            control.MouseMove -= OnMouseMove;
            control.MouseUp -= OnMouseUp;
            control.MouseClick -= OnMouseClick;
            control.MouseWheel -= OnMouseWheel;
            listeners.Clear();
            // Handles disposed after this call find nothing to remove, which List.Remove treats as
            // a no-op.
            wheelListeners.Clear();
        }
    }
}
