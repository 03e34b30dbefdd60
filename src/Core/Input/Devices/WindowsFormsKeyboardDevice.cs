/*
 * Subscribes to the control's PreviewKeyDown, KeyDown, KeyPress and KeyUp events when constructed,
 * and hands each event, converted to the core's argument types, to the attached listeners in the
 * order they were attached. AttachListener returns a handle that detaches that listener when
 * disposed. Dispose unsubscribes from the control and drops all listeners.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SeldaVik.Core.Input.Devices
{
    /// <summary>
    /// Forwards the key events of one Windows Forms control to the attached listeners.
    /// </summary>
    [ComVisible(false)]
    public sealed class WindowsFormsKeyboardDevice : IKeyboardDevice, IDisposable
    {
        private readonly Control control;
        private readonly List<IKeyboardListener> listeners = new List<IKeyboardListener>();

        public WindowsFormsKeyboardDevice(Control control)
        {
            this.control = control;
            control.PreviewKeyDown += OnPreviewKeyDown;
            control.KeyDown += OnKeyDown;
            control.KeyPress += OnKeyPress;
            control.KeyUp += OnKeyUp;
        }

        public IDisposable AttachListener(IKeyboardListener listener)
        {
            listeners.Add(listener);
            // List.Remove drops only the first equal entry, so a listener attached twice stays
            // until both of its handles are disposed.
            return new DelegateDisposable(() => listeners.Remove(listener));
        }

        private void OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            var args = e.GetKeyState();
            // Looping over a ToArray copy lets a listener attach or detach from inside its
            // callback without breaking the loop; a listener added that way first hears the next
            // event.
            foreach (var listener in listeners.ToArray()) listener.PreviewKeyDown(args);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            var args = e.GetKeyState();
            foreach (var listener in listeners.ToArray()) listener.KeyDown(args);
            // The same args object passes through every listener, so if RemoveKeyPress is left
            // set, Windows Forms skips the KeyPress for this key and OnKeyPress is not called.
            if (args.RemoveKeyPress) e.SuppressKeyPress = true;
        }

        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            var args = new KeyPressStateEventArgs(e.KeyChar);
            foreach (var listener in listeners.ToArray()) listener.KeyPress(args);
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            var args = e.GetKeyState();
            foreach (var listener in listeners.ToArray()) listener.KeyUp(args);
        }

        public void Dispose()
        {
            control.PreviewKeyDown -= OnPreviewKeyDown;
            control.KeyDown -= OnKeyDown;
            control.KeyPress -= OnKeyPress;
            control.KeyUp -= OnKeyUp;
            listeners.Clear();
        }
    }
}
